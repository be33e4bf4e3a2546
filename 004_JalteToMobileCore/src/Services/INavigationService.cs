/*
 * Declares navigation for Xamarin.Forms keyed by view-model type: pushing pages or modals with an
 * optional parameter, going back, trimming the back stack, showing popups and switching Shell
 * items.
 */
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Base;
using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Services
{
    public interface INavigationService
    {
        ViewModelBase PreviousPageViewModel { get; }

        ViewModelBase CurrentPageViewModel { get; }

        Task InitializeAsync();

        Task GoBackAsync(object parameter = null, bool isAnimated = true);

        Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase;

        Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase;

        Task NavigateToModalAsync<TViewModel>() where TViewModel : ViewModelBase;

        Task NavigateToModalAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase;

        Task RemoveLastFromBackStackAsync();

        Task RemoveBackStackAsync();

        /// <summary>
        /// The background color is nullable so callers can leave it out, while the close button and
        /// full-screen flags both default to true.
        /// </summary>
        Task ShowPopupAsync(View content, bool isCloseVisible = true, bool isFullScreen = true, Color? backgroundColor = null);

        Task ShowPopupAsync(Page popupPage);

        void SetCurrentShellItem(string route);

        BaseShell GetShell();
    }
}
