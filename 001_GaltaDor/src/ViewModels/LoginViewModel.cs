/*
 * Backs the login screen. It validates the username and password fields, stores the trimmed
 * identifier and hashed password in App.SettingsService, and asks ILoyaltyMemberSessionService to
 * log in. Success is judged afterwards from the IsLoggedIn setting, and the app's main page is
 * then replaced with either the PIN setup page or the app shell. Guest access skips the service
 * and marks the settings as a logged-in guest, and ViewModelLocator cleanups run around each page
 * switch.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using JalteTo.Mobile.Core.Validations;
using System;
using GaltaDor.Services;
using GaltaDor.Views;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        #region Private Variables

        /// <summary>
        /// Each field wraps its value together with its validation rules. Both are created in the
        /// constructor before AddValidations gives them their rules.
        /// </summary>
        private ValidatableObject<string> _userName;
        private ValidatableObject<string> _password;
        private bool _isMock;
        /// <summary>
        /// Set once in the constructor and used only by SignInAsync.
        /// </summary>
        private readonly ILoyaltyMemberSessionService _loyaltyMemberSessionService;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the username.
        /// </summary> 
        public ValidatableObject<string> UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary> 
        public ValidatableObject<string> Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Raises a change notification for binding; no method in this class reads it.
        /// </summary>
        public bool IsMock
        {
            get { return _isMock; }
            set
            {
                _isMock = value;
                OnPropertyChanged(nameof(IsMock));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command to sign in. 
        /// </summary>
        public ICommand CommandSignIn => new Command(async () => await SignInAsync(Enumerations.SystemLoginType.Email));

        /// <summary>
        /// Command to forgot password. 
        /// </summary>
        public ICommand CommandForgotPassword => new Command(async () => await ForgotPasswordAsync());


        public ICommand CommandContinueAsGuest => new Command(async () => await ContinueAsGuestAsync());

        public ICommand ValidateUserNameCommand => new Command(() => ValidateUserName());

        public ICommand ValidatePasswordCommand => new Command(() => ValidatePassword());

        public ICommand CommandSignUp => new Command(() => SignUp());

        public string LogoSource
        {
            get { return ""; }
        }

        /// <summary>
        /// Read from Functions on every get rather than cached.
        /// </summary>
        public string AppVersion
        {
            get
            {
                return Functions.GetApplicationVersion();
            }
        }
        /// <summary>
        /// Both flags mirror IsModuleLoyalty at construction time, raise no notifications, and do
        /// not follow later changes to that setting.
        /// </summary>
        public bool AllowRegistration { get; set; }
        public bool AllowGuestAccount { get; set; }

        #endregion

        #region Constructor

        public LoginViewModel(INavigationService navigationService,
                               ILoyaltyMemberSessionService loyaltyMemberSessionService
            ) :
                               base(navigationService)
        {
            try
            {
                AllowRegistration = App.SettingsService.IsModuleLoyalty;
                AllowGuestAccount = App.SettingsService.IsModuleLoyalty;
                _loyaltyMemberSessionService = loyaltyMemberSessionService;

                // The wrappers must exist before AddValidations runs, because it adds rules to
                // these instances.
                _userName = new ValidatableObject<string>();
                _password = new ValidatableObject<string>();
                AddValidations();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region View Model

        /// <summary>
        /// Use this method to load the data model and bind the actual view on load.
        /// </summary>
        /// <param name="navigationData">
        /// An object used for passing data when navigating to this view, e.g. Newly selected PartnerMember.
        /// </param>
        /// <returns></returns>
        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                return base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Only Email logins read the form; any other login type goes straight to the session
        /// service without validating or storing form values.
        /// </summary>
        private async Task SignInAsync(Enumerations.SystemLoginType type)
        {
            if (IsBusy) { return; }

            try
            {
                // Progress is shown with IsLoading, while the guard above checks IsBusy.
                IsLoading = true;

                if (type == Enumerations.SystemLoginType.Email)
                {
                    // A failed validation returns early, and the finally still clears IsLoading.
                    if (!Validate())
                        return;

                    var hashedPassword = Encryption.GenerateHash(Password.Value, Definitions.PasswordKey);

                    App.SettingsService.Identifier = UserName.Value.Trim();
                    App.SettingsService.Password = hashedPassword;
                }

                // Nothing is read from this call's result. Success is taken from IsLoggedIn
                // afterwards, so a failed login leaves the user on this page.
                await _loyaltyMemberSessionService.LoginAsync(type);

                // We check if the login was successful
                if (App.SettingsService.IsLoggedIn)
                {
                    // Cleanup appshell viewmodel so it can be re-initialized
                    ViewModelLocator.Cleanup(typeof(AppShellViewModel), true);

                    // A required PIN change routes to PIN setup instead of the shell. The modal
                    // push happens before MainPage is replaced with a SetInitialPinView.
                    if (App.SettingsService.ChangePINRequired)
                    {
                        ViewModelLocator.Cleanup(typeof(SetInitialPinViewModel), true);
                        await NavigateToModalAsync<SetInitialPinViewModel>();

                        Xamarin.Forms.Application.Current.MainPage = new SetInitialPinView();
                        // Cleanup login viewmodel so it can be re-initialized once it navs back to login page
                        ViewModelLocator.Cleanup(typeof(LoginViewModel), true);
                    }
                    else
                    {
                        Xamarin.Forms.Application.Current.MainPage = new AppShellView();
                    }

                    // On both paths the login view model is cleaned up once MainPage has changed.
                    ViewModelLocator.Cleanup(typeof(LoginViewModel), true);
                }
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

        private async Task ForgotPasswordAsync()
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;
                // The typed username, which may be empty, is passed as navigation data to the
                // forgot-PIN page.
                await NavigateToModalAsync<ForgotPinViewModel>(UserName.Value);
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
        /// Method to sign up as guest
        /// </summary>
        /// <returns></returns>
        private async Task ContinueAsGuestAsync()
        {
            if (IsBusy) { return; }

            try
            {
                IsLoading = true;

                // Task.FromResult returns an already completed task, so this await finishes
                // synchronously.
                await Task.FromResult(true);

                // Guest sessions are set up locally: IsLoggedIn is set and the guest flag applied
                // without calling the session service.
                App.SettingsService.IsLoggedIn = true;
                App.SettingsService.SetGuestUser();

                // Cleanup appshell viewmodel so that it can be re-initialized
                ViewModelLocator.Cleanup(typeof(AppShellViewModel), true);
                Xamarin.Forms.Application.Current.MainPage = new AppShellView();

                ViewModelLocator.Cleanup(typeof(LoginViewModel), true);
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

        /// <summary>
        /// Method to validate input.
        /// </summary>
        /// <returns>True or false.</returns>
        bool Validate()
        {
            try
            {
                // Both validators run before the results are combined, so each field shows its own
                // message. Writing ValidateUserName() && ValidatePassword() would skip the
                // password check whenever the username is invalid.
                var isValidUserName = ValidateUserName();
                var isValidPassword = ValidatePassword();

                return isValidUserName && isValidPassword;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Method to validate username.
        /// </summary>
        /// <returns>True or False.</returns>
        bool ValidateUserName()
        {
            try
            {
                // Any exception is logged and rethrown; from Validate it reaches the handler in
                // SignInAsync.
                return _userName.Validate();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Method to validate password.
        /// </summary>
        /// <returns>True or False.</returns>
        bool ValidatePassword()
        {
            try
            {
                return _password.Validate();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Method to add validations to user input.
        /// </summary>
        void AddValidations()
        {
            try
            {
                // Each field gets one rule that rejects null or empty values, with a message built
                // from the field name followed by the required-field resource.
                _userName.Validations.Add(new IsNotNullOrEmptyRule<string>
                {
                    ValidationMessage = AppResources.Username + " " + AppResources.IsRequired
                });

                _password.Validations.Add(new IsNotNullOrEmptyRule<string>
                {
                    ValidationMessage = AppResources.Password + " " + AppResources.IsRequired
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Public so HomeViewModel can open sign-up after it has switched to the login page. The
        /// call is ignored while IsBusy is set, and IsBusy stays set until the modal navigation
        /// completes.
        /// </summary>
        public async void SignUp()
        {
            if (IsBusy) { return; }

            try
            {
                IsBusy = true;
                await NavigateToModalAsync<SignUpViewModel>();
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
        #endregion
    }
}
