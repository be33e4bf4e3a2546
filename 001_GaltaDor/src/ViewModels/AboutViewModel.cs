/*
 * Backs the About screen. It shows the app version and the current theme name, and it builds the
 * terms-and-conditions and privacy-policy links by joining a fixed base address to relative paths
 * held in App.SettingsService; those links open in the system browser. Commands are built fresh on
 * each property read. They route to private handlers that check IsBusy and report errors through
 * ExceptionHandler instead of throwing. OnViewAppearing reloads the displayed name from settings
 * each time the view shows. Logout clears a guest session locally, or calls the loyalty member
 * session service for a member, and then swaps in a new login stack once settings report the user
 * as logged out.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Services;
using GaltaDor.Views;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using JalteTo.Mobile.Core.Extensions;

namespace GaltaDor.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        #region PRIVATE PROPERTIES

        /// <summary>
        /// Base address that the relative document paths from settings are joined to. The Length
        /// checks in both URL getters mean an empty value here would turn both links off.
        /// </summary>
        private const string ApiBaseUrl = "https://consumer-portal.example/";

        private string _name;

        #endregion

        #region COMMANDS

        /// <summary>
        /// A new Command is created on every get, so a binding that reads the property more than
        /// once receives different instances.
        /// </summary>
        public ICommand CommandChangeTheme
        {
            get { return new Command(() => OnChangeThemeTapped()); }
        }

        #endregion

        #region PUBLIC PROPERTIES

        public string DisplayAppVersion
        {
            get { return AppInfo.VersionString; }
        }

        /// <summary>
        /// Read straight from settings with no backing field, so the label shows a new name only
        /// when OnChangeThemeTapped raises the change notification.
        /// </summary>
        public string DisplayTheme
        {
            get { return App.SettingsService.SelectedThemeName; }
        }

        public string TermsAndConditionsUrl
        {
            get
            {
                // EmptyIfNull lets a null path from settings count as empty, so the getter returns
                // an empty string, never null, when either part is missing. Otherwise
                // UriHelper.CombineUri joins the two.
                if (ApiBaseUrl.Length > 0 && App.SettingsService.UrlTermsAndConditions.EmptyIfNull().Length > 0)
                {
                    return UriHelper.CombineUri(ApiBaseUrl,
                        App.SettingsService.UrlTermsAndConditions);
                }

                return "";
            }
        }

        public string PrivacyPolicyUrl
        {
            get
            {
                if (ApiBaseUrl.Length > 0 && App.SettingsService.UrlPrivacyPolicy.EmptyIfNull().Length > 0)
                {
                    return UriHelper.CombineUri(ApiBaseUrl, App.SettingsService.UrlPrivacyPolicy);
                }

                return "";
            }
        }

        /// <summary>
        /// Recomputed on every read, so it follows the current settings. No change notification is
        /// raised for it or for HasTermsAndConditions in this class.
        /// </summary>
        public bool HasPrivacyPolicy => PrivacyPolicyUrl.EmptyIfNull().Length > 0;

        public bool HasTermsAndConditions => TermsAndConditionsUrl.EmptyIfNull().Length > 0;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        #endregion

        public IThemeService ThemeService { get; }

        #region COMMANDS

        public ICommand CommandTermsAndConditionsTapped
        {
            get { return new Command(() => OnTermsAndConditionsTapped()); }
        }

        public ICommand CommandPrivacyPolicyTapped
        {
            get { return new Command(() => OnPrivacyPolicyTapped()); }
        }

        public ICommand CommandLogout
        {
            get { return new Command(() => OnLogoutTapped()); }
        }

        #endregion

        #region CONSTRUCTORS

        public AboutViewModel(INavigationService navigationService,
            IThemeService themeService) : base(navigationService)
        {
            ThemeService = themeService;
        }

        #endregion

        #region INHERITED METHODS

        public override void OnViewAppearing()
        {
            try
            {
                base.OnViewAppearing();
                // Reloaded on every appearance, so the shown name follows any change saved in
                // settings while the view was hidden.
                Name = App.SettingsService.FullName;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion

        #region PRIVATE METHODS

        private void OnChangeThemeTapped()
        {
            try
            {
                ThemeService.ApplyNextTheme();
                // DisplayTheme has no backing field, so it must be re-announced after the switch
                // for the label to read the selected theme name again.
                OnPropertyChanged(nameof(DisplayTheme));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void OnTermsAndConditionsTapped()
        {
            // The IsBusy check keeps a second tap from launching another browser while the first
            // launch is awaited. A missing link makes the tap a no-op.
            if (IsBusy || !HasTermsAndConditions)
                return; // Short circuit

            try
            {
                IsBusy = true;
                await Browser.OpenAsync(TermsAndConditionsUrl, BrowserLaunchMode.SystemPreferred);

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            finally
            {
                // Cleared in finally, so a failed browser launch does not leave the screen locked
                // against further taps.
                IsBusy = false;
            }
        }

        private async void OnPrivacyPolicyTapped()
        {
            if (IsBusy || !HasPrivacyPolicy)
                return; // Short circuit

            try
            {
                IsBusy = true;
                await Browser.OpenAsync(PrivacyPolicyUrl, BrowserLaunchMode.SystemPreferred);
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

        private async void OnLogoutTapped()
        {
            if (IsBusy)
                return; // Short circuit

            try
            {
                IsLoading = true;

                // Guests have no server session, so their local settings are cleared directly.
                // Members are logged out through the session service instead.
                if (App.SettingsService.IsGuestUser)
                    App.SettingsService.Logout();

                else
                {
                    await ViewModelLocator.Resolve<ILoyaltyMemberSessionService>().LogoutAsync();
                }

                #region Cleanup

                // The redirect depends on settings reporting that the logout took effect. If it
                // did not, the user stays on this page and no cleanup runs.
                if (App.SettingsService.IsLoggedIn == false)
                {
                    ViewModelLocator.Cleanup(typeof(LoginViewModel), true);

                    #region Redirect User to Login Page

                    // Replacing MainPage with a new NavigationPage drops the current navigation
                    // stack, so Back cannot return to the signed-in screens.
                    Application.Current.MainPage = new NavigationPage(new LoginView());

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

        #endregion
    }
}
