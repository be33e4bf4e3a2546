/*
 * Backs the app's flyout shell. It exposes whether the flyout is open and which modules settings
 * enable, and it offers logout, profile and about commands. The logout, profile and about handlers
 * close the flyout before acting. Logout clears a guest session locally or calls the loyalty
 * member session service; once settings report the user as logged out, it replaces the main page
 * with a new login stack. Connectivity reports become toasts before the base class handles the new
 * state.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.Views;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class AppShellViewModel : ViewModelBase
    {
        #region PRIVATE PROPERTIES
        
        private bool _flyoutIsPresented;
        
        #endregion
        
        #region PUBLIC PROPERTIES

        public bool FlyoutIsPresented
        {
            get { return _flyoutIsPresented; }
            set
            {
                _flyoutIsPresented = value;
                OnPropertyChanged(nameof(FlyoutIsPresented));
            }
        }
        
        #endregion
        
        #region COMMANDS

        public ICommand CommandLogout =>
            new Command(() => Logout());

        public ICommand CommandProfile =>
            new Command(() => Profile());
        
        public ICommand CommandAbout =>
            new Command(() => About());

        #endregion
        
        /// <summary>
        /// Read from settings on every access with no change notification, so a binding sees a
        /// module change only when it is evaluated again.
        /// </summary>
        public bool IsModuleLoyalty
        {
            get => App.SettingsService.IsModuleLoyalty;
        }
        
        public bool IsModuleBcard
        {
            get => App.SettingsService.IsModuleBcard;
        }

        #region CONSTRUCTORS

        public AppShellViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
        
        #endregion
        
        #region HELPER METHODS

        private async void Logout()
        {
            if (IsBusy)
                return;
            try
            {                
                IsLoading = true;
                // Closed first, so the menu is hidden while the logout runs.
                FlyoutIsPresented = false;
                
                if (App.SettingsService.IsGuestUser)
                    App.SettingsService.Logout();
                
                else
                {
                    await ViewModelLocator.Resolve<ILoyaltyMemberSessionService>().LogoutAsync();
                }
                
                #region Cleanup
                
                // Redirects only if the logout took effect; otherwise the user stays in the shell.
                if (!App.SettingsService.IsLoggedIn)
                {
                    ViewModelLocator.Cleanup(typeof(LoginViewModel), true);

                    #region Redirect User to Login Page

                    // A new NavigationPage replaces the shell and its history, so Back cannot
                    // reach signed-in pages.
                    Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginView());

                    #endregion
                }
                
                #endregion
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }
        
        private async void Profile()
        {
            if (IsBusy)
                return;
            try
            {                
                IsBusy = true;
                FlyoutIsPresented = false;

                await NavigateToAsync<ProfileViewModel>();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        private async void About()
        {
            if (IsBusy)
                return;
            try
            {                
                IsBusy = true;
                FlyoutIsPresented = false;

                await NavigateToAsync<AboutViewModel>();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Matches the Connectivity.ConnectivityChanged handler signature and forwards only the
        /// NetworkAccess value to the override below.
        /// </summary>
        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                OnConnectivityChanged(e.NetworkAccess);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion

        #region INHERITED METHODS

        public override void OnConnectivityChanged(NetworkAccess networkAccess)
        {
            try
            {

                // Only full internet access counts as online. Every other value, including
                // local-only and constrained access, shows the offline toast.
                if (networkAccess == NetworkAccess.Internet)
                {
                    // The back-online toast fires only on a transition, so repeated Internet
                    // reports stay silent.
                    if (CurrentNetworkAccess != NetworkAccess.Internet)
                    {
                        // Unknown before: the first report, at start; an app that starts online has nothing to tell
                        if (CurrentNetworkAccess != NetworkAccess.Unknown)
                            MessageDialog.Toast(Translator.Translate("TOAST_BackOnline"));
                    }
                }
                else
                {
                    // This branch has no transition check, so every non-internet report shows the
                    // offline toast again.
                    MessageDialog.Toast(Translator.Translate("TOAST_YouAreOffline"));
                }

                // The checks above read CurrentNetworkAccess before this base call runs.
                base.OnConnectivityChanged(networkAccess);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion
    }
}
