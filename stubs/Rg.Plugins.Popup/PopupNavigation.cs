// Stand-in for Rg.Plugins.Popup's PopupNavigation (package Rg.Plugins.Popup): the stack of open popups.
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupPage> Pushed;
        event EventHandler<PopupPage> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public event EventHandler<PopupPage> Pushed;
        public event EventHandler<PopupPage> Popped;

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        /// <summary>
        /// Here `animate` is ignored and the task is already complete on return, both for pushing
        /// and for removing. In the plugin, `animate` decides whether the popup animates, and the
        /// task ends once the platform has shown or removed the page.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_popupStack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");

            // Like the platform plugin: the popup hangs below the application's main page so that
            // resources and styles resolve, and it appears above the current page.
            page.Parent = Application.Current?.MainPage;
            _popupStack.Add(page);
            page.SendAppearing();
            Pushed?.Invoke(this, page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_popupStack.Count == 0)
                throw new IndexOutOfRangeException("No Page in PopupStack");

            return RemovePageAsync(_popupStack[_popupStack.Count - 1], animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_popupStack.Remove(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");

            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, page);
            return Task.CompletedTask;
        }
    }
}
