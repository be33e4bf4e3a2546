/*
 * Maps view-model types to Xamarin.Forms pages by a naming convention and moves the user between
 * them: pushing, modal pushing, popping, showing popups and pruning the back stack. Where a page
 * goes depends on what Application.Current.MainPage is at that moment: an AppShellView shell, a
 * NavigationPage (for example around LoginView), or a ContentPageBase. Popups from
 * Rg.Plugins.Popup are recorded in PopupStack, and the current/previous view-model lookups and the
 * go-back logic check that list before the main page's modal and navigation stacks. After a page
 * is shown, its BindingContext view model is initialized with the navigation parameter; when a
 * page is left, that view model's type is cleaned up through ViewModelLocator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JalteTo.Mobile.Controls;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using GaltaDor.ViewModels;
using GaltaDor.Views;
using Xamarin.Forms;

namespace GaltaDor.Services
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Resolves the view model of the page one level below the visible one. With two or more
        /// recorded popups it is the second-to-last popup, and with exactly one popup it is the top
        /// of MainPage's navigation stack. Without popups it reads the shell's stacks: the
        /// second-to-last modal, or the top navigation page when one modal is open. For example,
        /// with no modals and a navigation stack of 4 pages, index 2 is returned. Any exception,
        /// including the one raised when GetShell finds no shell, yields null.
        /// </summary>
        public ViewModelBase PreviousPageViewModel
        {
            get
            {
                try
                {
                    Page toReturn = null;

                    if (PopupStack.Count > 0)
                    {
                        if (PopupStack.Count >= 2)
                        {
                            toReturn = PopupStack[PopupStack.Count - 2];
                        }
                        else
                        {
                            toReturn = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                        }
                    }
                    else
                    {
                        var shell = GetShell();

                        if (shell.Navigation.ModalStack.Count >= 2)
                        {
                            toReturn = shell.Navigation.ModalStack[shell.Navigation.ModalStack.Count - 2];
                        }
                        else if (shell.Navigation.ModalStack.Count == 1)
                        {
                            toReturn = shell.Navigation.NavigationStack.LastOrDefault();
                        }
                        else if (shell.Navigation.NavigationStack.Count == 2)
                        {
                            // With exactly two navigation entries, index 0 is not read. The page
                            // comes from the shell's selected item chain instead (ShellItem, then
                            // ShellSection, then ShellContent), and it is null when that content
                            // is not a Page.
                            toReturn = shell.CurrentItem.CurrentItem.CurrentItem.Content as Page;
                        }
                        else
                        {
                            toReturn = shell.Navigation.NavigationStack[shell.Navigation.NavigationStack.Count - 2];
                        }
                    }

                    return toReturn?.BindingContext as ViewModelBase;
                }
                catch (Exception ex)
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Resolves the view model of the visible page in this order: the top recorded popup, then
        /// MainPage's top modal, then the navigation stack. A stack of exactly one entry is the
        /// root case. There the shell's presented page (through IShellSectionController) or the
        /// NavigationPage's CurrentPage is used. A deeper stack uses its last entry. The result is
        /// null when MainPage is null, when the root is neither kind of page, or on any exception.
        /// </summary>
        public ViewModelBase CurrentPageViewModel
        {
            get
            {
                try
                {

                    ViewModelBase viewModel = null;

                    if (PopupStack.Count > 0)
                    {
                        viewModel = PopupStack.LastOrDefault().BindingContext as ViewModelBase;
                    }
                    else
                    {
                        var mainPage = Application.Current.MainPage;

                        if (mainPage != null)
                        {
                            if (mainPage.Navigation.ModalStack.Count > 0)
                            {
                                viewModel = mainPage.Navigation.ModalStack.LastOrDefault().BindingContext as ViewModelBase;
                            }
                            else if (mainPage.Navigation.NavigationStack.Count == 1)
                            {
                                var shell = mainPage as AppShellView;
                                if (shell != null)
                                {
                                    viewModel = ((IShellSectionController)shell.CurrentItem.CurrentItem).PresentedPage.BindingContext as ViewModelBase;
                                }
                                else
                                {
                                    var navPage = mainPage as NavigationPage;
                                    if (navPage != null)
                                    {
                                        viewModel = navPage.CurrentPage.BindingContext as ViewModelBase;
                                    }
                                }
                            }
                            else
                            {
                                viewModel = mainPage.Navigation.NavigationStack.LastOrDefault().BindingContext as ViewModelBase;
                            }
                        }

                    }

                    return viewModel;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Only ShowPopupAsync(PopupPageBase) adds to this list and only ClosePopupAsync removes
        /// from it. Pages shown through the other ShowPopupAsync overloads are pushed as modals and
        /// are not recorded here.
        /// </summary>
        public List<PopupPage> PopupStack { get; set; } = new List<PopupPage>();

        /// <summary>
        /// Chooses the root page from the stored login state and returns an already completed task.
        /// </summary>
        public Task InitializeAsync()
        {
            try
            {
                // A logged-in user who must change the PIN is logged out first, so the check below
                // sends them to the login page.
                if (App.SettingsService.IsLoggedIn && App.SettingsService.ChangePINRequired)
                {
                    App.SettingsService.Logout();
                }

                if (!App.SettingsService.IsLoggedIn)
                {
                    Application.Current.MainPage = new NavigationPage(new LoginView());
                }
                else
                {
                    // After login the app root is the shell, which the push, back-stack and
                    // shell-item methods below look for.
                    Application.Current.MainPage = new AppShellView();

                }

                return Task.FromResult<bool>(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Public entry point for going back. It delegates to InternalGoBackAsync, which decides
        /// between closing a popup, popping a modal and popping a page.
        /// </summary>
        public async Task GoBackAsync(object parameter = null, bool isAnimated = true)
        {
            try
            {
                await InternalGoBackAsync(parameter, isAnimated);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// These four overloads differ only in the parameter they pass on and in the modal flag.
        /// The modal flag is honored only when MainPage is the shell.
        /// </summary>
        public Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            try
            {
                return InternalNavigateToAsync(typeof(TViewModel), null, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public Task NavigateToAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            try
            {
                return InternalNavigateToAsync(typeof(TViewModel), parameter, false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public Task NavigateToModalAsync<TViewModel>() where TViewModel : ViewModelBase
        {
            try
            {
                return InternalNavigateToAsync(typeof(TViewModel), null, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public Task NavigateToModalAsync<TViewModel>(object parameter) where TViewModel : ViewModelBase
        {
            try
            {
                return InternalNavigateToAsync(typeof(TViewModel), parameter, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the page just below the top of the shell's navigation stack. For example, [A, B,
        /// C] becomes [A, C]. Nothing happens when MainPage is not an AppShellView. With fewer than
        /// two entries the index is out of range, and that exception is logged and rethrown.
        /// </summary>
        public Task RemoveLastFromBackStackAsync()
        {
            try
            {
                AppShellView mainPage = Application.Current.MainPage as AppShellView;

                if (mainPage != null)
                {
                    mainPage.Navigation.RemovePage(mainPage.Navigation.NavigationStack[mainPage.Navigation.NavigationStack.Count - 2]);
                }

                return Task.FromResult<bool>(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Strips the shell's history so only the top page is left. Every page it removes first has
        /// its view model's type cleaned up through ViewModelLocator. Nothing happens when MainPage
        /// is not an AppShellView.
        /// </summary>
        public Task RemoveBackStackAsync()
        {
            try
            {
                AppShellView mainPage = Application.Current.MainPage as AppShellView;

                if (mainPage != null)
                {
                    // Modal pages are handled first, with a loop bound that stops short of the
                    // last (visible) modal.
                    if (mainPage.Navigation.ModalStack.Count > 0)
                    {
                        for (var i = 0; i < mainPage.Navigation.ModalStack.Count() - 1; i++)
                        {
                            var page = mainPage.Navigation.ModalStack[i];

                            if (page != null)
                            {
                                var viewModel = page.BindingContext as ViewModelBase;
                                if (viewModel != null)
                                {
                                    ViewModelLocator.Cleanup(viewModel.GetType(), true);
                                }

                                mainPage.Navigation.RemovePage(page);
                            }
                        }
                    }
                    // The loop walks from the second-to-last index down to 0, so each removal
                    // leaves the indexes still to be visited unchanged and the top page is never
                    // touched. For example, with 4 pages it removes indexes 2, 1 and 0.
                    for (var i = mainPage.Navigation.NavigationStack.Count() - 2; i >= 0; i--)
                    {
                        var page = mainPage.Navigation.NavigationStack[i];

                        if (page != null)
                        {
                            var viewModel = page.BindingContext as ViewModelBase;
                            if (viewModel != null)
                            {
                                ViewModelLocator.Cleanup(viewModel.GetType(), true);
                            }

                            mainPage.Navigation.RemovePage(page);
                        }
                    }
                }

                return Task.FromResult<bool>(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the page for the view-model type and shows it according to the current root. A
        /// PopupPageBase goes to the popup stack and returns early, because ShowPopupAsync
        /// initializes its view model. The shell pushes the page normally or modally. A
        /// NavigationPage pushes it normally. A LoginView with neither root becomes the new root
        /// inside a NavigationPage. A ContentPageBase root pushes it modally.
        /// </summary>
        private async Task InternalNavigateToAsync(Type viewModelType, object parameter, bool isModal = false)
        {
            try
            {
                Page page = CreatePage(viewModelType, parameter);

                var popupPage = page as PopupPageBase;

                if (popupPage != null)
                {
                    await ShowPopupAsync(popupPage, parameter);
                    return;
                }

                AppShellView mainPage = Application.Current.MainPage as AppShellView;

                if (mainPage != null)
                {
                    if (!isModal)
                    {
                        await mainPage.Navigation.PushAsync(page);
                    }
                    else
                    {
                        await mainPage.Navigation.PushModalAsync(page);
                    }
                }
                else
                {
                    var navPage = Application.Current.MainPage as NavigationPage;

                    if (navPage != null)
                    {

                        // isModal is not consulted on a NavigationPage root, so the page is always
                        // pushed onto the navigation stack.
                        await navPage.PushAsync(page);
                    }
                    else if (page is LoginView)
                    {
                        Application.Current.MainPage = new NavigationPage(page);
                    }
                    else
                    {
                        var content = Application.Current.MainPage as ContentPageBase;

                        if (content != null)
                        {
                            await content.Navigation.PushModalAsync(page);
                        }
                    }
                }
                // Initialization runs after the page is on screen, and the view model receives the
                // same parameter that was passed to the navigate call.
                await (page.BindingContext as ViewModelBase).InitializeAsync(parameter);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Closes the topmost layer: a recorded popup first, otherwise MainPage's top modal,
        /// otherwise its top navigation page. The leaving view model's type is cleaned up along the
        /// way.
        /// </summary>
        private async Task InternalGoBackAsync(object parameter = null, bool isAnimated = true)
        {
            try
            {
                Page mainPage = Application.Current.MainPage;

                if (PopupStack.Count > 0)
                {
                    await ClosePopupAsync();
                }
                else if (mainPage != null)
                {
                    if (mainPage.Navigation.ModalStack.Count > 0)
                    {
                        if (CurrentPageViewModel != null)
                        {
                            // Cleanup must run before the pop. CurrentPageViewModel is recomputed
                            // from the stacks on every read, so after the pop it would name the
                            // page below instead of the one leaving.
                            ViewModelLocator.Cleanup(CurrentPageViewModel.GetType(), true);
                        }

                        await mainPage.Navigation.PopModalAsync(isAnimated);
                    }
                    else
                    {
                        if (CurrentPageViewModel != null)
                        {
                            ViewModelLocator.Cleanup(CurrentPageViewModel.GetType(), true);
                        }

                        await mainPage.Navigation.PopAsync(isAnimated);
                    }
                }
                else
                {
                    if (CurrentPageViewModel != null)
                    {
                        ViewModelLocator.Cleanup(CurrentPageViewModel.GetType(), true);
                    }
                    await Application.Current.MainPage.Navigation.PopAsync(isAnimated);
                }
                // Read after the pop, CurrentPageViewModel is the page now on top. For example,
                // popping B off [A, B] with a parameter calls InitializeAsync(parameter) on A's
                // view model. Without a parameter, the revealed page is not re-initialized.
                if (parameter != null && CurrentPageViewModel != null)
                {
                    await CurrentPageViewModel.InitializeAsync(parameter);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Derives the view type by deleting every "Model" in the view model's full name. For
        /// example, GaltaDor.ViewModels.LoginViewModel becomes GaltaDor.Views.LoginView. The view
        /// is looked up in the view model's own assembly, and Type.GetType returns null when no
        /// such type exists.
        /// </summary>
        private Type GetPageTypeForViewModel(Type viewModelType)
        {
            try
            {
                var viewName = viewModelType.FullName.Replace("Model", string.Empty);
                var viewModelAssemblyName = viewModelType.GetTypeInfo().Assembly.FullName;
                string viewAssemblyName = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", viewName, viewModelAssemblyName);
                var viewType = Type.GetType(viewAssemblyName);
                return viewType;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Turns a null lookup into an exception naming the view-model type. Otherwise it creates
        /// the page through its parameterless constructor.
        /// </summary>
        private Page CreatePage(Type viewModelType, object parameter)
        {
            try
            {
                Type pageType = GetPageTypeForViewModel(viewModelType);

                if (pageType == null)
                {
                    throw new Exception($"Cannot locate page type for {viewModelType}");
                }

                return Activator.CreateInstance(pageType) as Page;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Wraps a bare view in a CustomPopupPage, handing it this service, and pushes it as an
        /// ordinary modal. Because it is not added to PopupStack, going back treats it as a modal
        /// page.
        /// </summary>
        public async Task ShowPopupAsync(View content, bool isCloseVisible = true, bool isFullScreen = true, Color? backgroundColor = null)
        {
            try
            {
                var popupPage = new CustomPopupPage(content, this, isFullScreen, isCloseVisible, backgroundColor);
                await Application.Current.MainPage.Navigation.PushModalAsync(popupPage);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Pushes an existing page as a modal without recording it in PopupStack and without
        /// initializing its view model.
        /// </summary>
        public async Task ShowPopupAsync(Page popupPage)
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(popupPage);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The popup is recorded only after the push succeeds, so a failed push leaves PopupStack
        /// unchanged. Its view model is then initialized with the parameter, as a normally
        /// navigated page's view model would be.
        /// </summary>
        public async Task ShowPopupAsync(PopupPageBase popupPageBase, object parameter = null)
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(popupPageBase);
                PopupStack.Add(popupPageBase);

                await (popupPageBase.BindingContext as ViewModelBase).InitializeAsync(parameter);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// While PopupStack is non-empty, CurrentPageViewModel resolves to the top popup, so
        /// cleanup must happen before the entry is removed from the list. The list entry and the
        /// displayed popup are then both dropped. InternalGoBackAsync calls this only when at least
        /// one popup is recorded.
        /// </summary>
        public async Task ClosePopupAsync()
        {
            try
            {
                ViewModelLocator.Cleanup(CurrentPageViewModel.GetType(), true);
                var currentPopup = PopupStack.LastOrDefault();

                PopupStack.Remove(currentPopup);

                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Selects a shell destination by route. Top-level shell items are searched first, then the
        /// sections of the currently selected item. Nothing changes when no route matches or when
        /// no shell is found.
        /// </summary>
        public void SetCurrentShellItem(string route)
        {
            try
            {
                BaseShell shell = GetShell();

                if (shell != null)
                {
                    var item = shell.Items.Where(x => x.Route == route).FirstOrDefault();
                    if (item != null)
                    {
                        shell.CurrentItem = item;
                    }
                    else
                    {
                        if (shell.CurrentItem != null)
                        {
                            var itemTab = shell.CurrentItem.Items.Where(x => x.Route == route).FirstOrDefault();

                            if (itemTab != null)
                            {
                                shell.CurrentItem.CurrentItem = itemTab;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Finds the shell either as the app root or as the current page of a NavigationPage root,
        /// and returns null in every other case.
        /// </summary>
        public BaseShell GetShell()
        {
            try
            {
                var shell = Application.Current.MainPage as AppShellView;
                if (shell != null)
                {
                    return shell;
                }
                else
                {
                    var navPage = Application.Current.MainPage as NavigationPage;
                    if (navPage != null && navPage.CurrentPage is AppShellView)
                    {
                        return navPage.CurrentPage as AppShellView;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
