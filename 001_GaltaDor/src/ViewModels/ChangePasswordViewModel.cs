/*
 * Drives a screen that changes the member's password in two modes. The normal mode needs the
 * current password unless the stored password equals the hash of an empty input. The recovery mode
 * finds the member by email and needs a successful OTPResult before it saves. InitializeAsync
 * either resets the form and picks the mode from a bool, or receives an OTPResult and runs Save
 * again with it. Save validates the input, hashes each password with HashKey, calls
 * ChangePasswordAsync and reacts to the result flags. OTPResult is cleared after each Save attempt
 * that passes the busy check, so one code covers one attempt.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Services;
using GaltaDor.Views;
using Xamarin.Forms;
using GaltaDor.Models;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;

namespace GaltaDor.ViewModels
{
    public class ChangePasswordViewModel : JalteTo.Mobile.Core.Base.ViewModelBase
    {
        #region Private

        /// <summary>
        /// Key passed to every Encryption.GenerateHash call in this class. The passwords sent to
        /// the service and the one kept in App.SettingsService are hashed with it, and
        /// IsCurrentPasswordRequired compares against a hash made with the same key.
        /// </summary>
        private const string HashKey = Definitions.PasswordKey;

        private string _currentPassword;
        private string _newPassword;
        private string _confirmPassword;
        /// <summary>
        /// Chooses between the normal change flow and the email-based recovery flow; Save and
        /// Validate branch on it.
        /// </summary>
        private bool _isRecoveryMode;
        private string _otp;
        private string _email;
        private bool _isCurrentPasswordVisible;

        private readonly IOTPService OTPService;
        private readonly ILoyaltyMemberService LoyaltyMemberService;
        #endregion

        #region Properties

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                OnPropertyChanged();
            }
        }

        public string CurrentPassword
        {
            get
            {
                return _currentPassword;
            }
            set
            {
                _currentPassword = value;
                OnPropertyChanged();
            }
        }

        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                _newPassword = value;
                OnPropertyChanged();
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }
            set
            {
                _confirmPassword = value;
                OnPropertyChanged();
            }
        }

        public string OTP
        {
            get
            {
                return _otp;
            }
            set
            {
                _otp = value;
                OnPropertyChanged();
            }
        }

        public bool IsRecoveryMode
        {
            get
            {
                return _isRecoveryMode;
            }
            set
            {
                _isRecoveryMode = value;
                OnPropertyChanged();
                // Title and IsCurrentPasswordRequired are computed from IsRecoveryMode, so the
                // view must be told that they changed too.
                OnPropertyChanged("Title");
                OnPropertyChanged("IsCurrentPasswordRequired");
            }
        }
        public string Title
        {
            get
            {
                if (IsRecoveryMode)
                {
                    return Translator.Translate("ForgotPassword");
                }
                else
                {
                    return Translator.Translate("ChangePassword");
                }
            }
        }
        /// <summary>
        /// Set by InitializeAsync when the page receives an OTPResult. In recovery mode, Save only
        /// gets past the OTP step when this is non-null and successful, and its finally block
        /// clears it.
        /// </summary>
        public OTPResult OTPResult { get; set; }
        
        public bool IsCurrentPasswordRequired
        {
            get
            {
                // False in recovery mode, or when the stored password equals the hash of an empty
                // input; true otherwise. For example, normal mode with a stored hash of a real
                // password gives true, so Validate demands CurrentPassword.
                return App.SettingsService.Password == Encryption.GenerateHash("", HashKey) || IsRecoveryMode ? false : true;
            }
        }
        #endregion

        #region Commands

        public ICommand CommandSave
        {
            get
            {
                // A new Command is built on each read of the property; the IsBusy check in Save,
                // not the command, stops overlapping saves.
                return new Command(() =>
                {
                    Save();
                });
            }
        }

        public ICommand CommandCancel
        {
            get
            {
                return new Command(() =>
                {
                    Cancel();
                });
            }
        }

        public ICommand CommandValidateEmail
        {
            get
            {
                return new Command(() =>
                {
                    ValidateEmail();
                });
            }
        }
        #endregion

        #region Constructors

        public ChangePasswordViewModel(INavigationService navigationService, IOTPService otpService
            , ILoyaltyMemberService loyaltyMemberService)
            : base(navigationService)
        {
            OTPService = otpService;
            LoyaltyMemberService = loyaltyMemberService;
            // Raises the IsRecoveryMode, Title and IsCurrentPasswordRequired notifications, so
            // bindings start in the normal change mode.
            IsRecoveryMode = false;
        }
        #endregion

        #region Overrides

        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // An OTPResult means the page is shown again after the one-time-code step. A
                // successful one runs Save again at once, which now skips the OTP navigation and
                // submits the change.
                if (navigationData is OTPResult otpResult)
                {
                    OTPResult = otpResult;

                    if (otpResult.IsSuccessful)
                        Save();
                }
                else
                {
                    OTPResult = null;
                    // ResetFields sets IsRecoveryMode to false, so it must run before the bool
                    // argument is applied, or it would undo recovery mode.
                    ResetFields();

                    // For example, navigating here with true opens the recovery flow, while false
                    // or any other non-OTPResult value leaves the normal mode.
                    if (navigationData is bool)
                        IsRecoveryMode = (bool)navigationData;
                }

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
        /// Clears the email and the three password fields and returns to normal mode; OTP keeps its
        /// value.
        /// </summary>
        private void ResetFields()
        {
            try
            {
                IsRecoveryMode = false;
                Email = string.Empty;
                CurrentPassword = string.Empty;
                NewPassword = string.Empty;
                ConfirmPassword = string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        /// <summary>
        /// Async void, so commands and InitializeAsync can fire it without awaiting. Exceptions
        /// inside the try are caught and passed to ExceptionHandler instead of reaching the caller.
        /// </summary>
        private async void Save()
        {
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;

                // Validate shows its own message and returns false for bad input, so no further
                // dialog is needed here; IsLoading has not been set yet.
                if (!Validate())
                    return;

                IsLoading = true;

                var parameter = new LoyaltyMemberChangePasswordParameter();
                parameter.IsRecoveryMode = IsRecoveryMode;

                if (IsRecoveryMode)
                {
                    // Recovery identifies the member by the trimmed email; if no member is found,
                    // the method returns without a message.
                    var loyaltyMember = await LoyaltyMemberService.GetByMailAsync(Email.Trim());
                    if (loyaltyMember != null)
                    {
                        // First pass in recovery mode: open the OTP modal for the member's stored
                        // email and stop. The finally block still clears OTPResult.
                        if (OTPResult == null || !OTPResult.IsSuccessful)
                        {
                            await NavigateToModalAsync<OTPViewModel>(loyaltyMember.Email);

                            return;
                        }

                        // Recovery sends only the new and confirm passwords; CurrentPassword stays
                        // unset because it is not required in this mode.
                        parameter.LoyaltyMemberID = loyaltyMember.LoyaltyMemberID;
                        parameter.NewPassword = Encryption.GenerateHash(NewPassword, HashKey);
                        parameter.ConfirmPassword = Encryption.GenerateHash(ConfirmPassword, HashKey);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Normal mode uses the member ID held in settings and sends all three
                    // passwords hashed with HashKey.
                    parameter.LoyaltyMemberID = App.SettingsService.LoyaltyMemberID;
                    parameter.CurrentPassword = Encryption.GenerateHash(CurrentPassword, HashKey);
                    parameter.ConfirmPassword = Encryption.GenerateHash(ConfirmPassword, HashKey);
                    parameter.NewPassword = Encryption.GenerateHash(NewPassword, HashKey);
                }

                var result = await LoyaltyMemberService.ChangePasswordAsync(parameter);

                if (result != null)
                {
                    if (result.IsSuccessful)
                    {
                        // A recovered password is not stored in settings. Instead, MainPage is
                        // replaced with a new NavigationPage rooted at LoginView.
                        if (IsRecoveryMode)
                        {
                            IsLoading = false;

                            await CoreMessageDialog.ShowAsync(Translator.Translate("PasswordHasBeenChangedLogin"), "", "OK");

                            Application.Current.MainPage = new NavigationPage(new LoginView());

                            return;
                        }

                        // Keeps the local copy in step with the accepted change, so later
                        // IsCurrentPasswordRequired checks compare against the new hash.
                        App.SettingsService.Password = parameter.NewPassword;

                        IsLoading = false;

                        await CoreMessageDialog.ShowAsync(Translator.Translate("PasswordHasBeenChanged"), "", "OK");

                        await GoBackAsync(null, true);
                    }
                    else
                    {
                        // Failure flags are checked in order: current password, then OTP, then a
                        // generic error, so only one message appears.
                        if (!result.IsCurrentPasswordValid)
                        {
                            CoreMessageDialog.Show(Translator.Translate("CurrentPasswordInvalid"), "", "OK");
                        }
                        else if (!result.IsOTPValid)
                        {
                            CoreMessageDialog.Show(Translator.Translate("MSG_InvalidOTP"), "", "OK");
                        }
                        else
                        {
                            CoreMessageDialog.Show(Translator.Translate("MSG_ErrorOccured"), "", "OK");
                        }
                    }
                }
                else
                {
                    // A null result uses the core library's resource string rather than
                    // Translator.
                    CoreMessageDialog.Show(JalteTo.Mobile.Core.Resources.AppResources.MSG_ErrorOccured, "", "OK");
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoading = false;
                // Clearing OTPResult makes the next recovery save open the OTP step again.
                OTPResult = null;
            }
        }

        /// <summary>
        /// Ignored while busy; otherwise goes back without passing data.
        /// </summary>
        private async void Cancel()
        {
            if (IsBusy)
                return;

            try
            {
                await GoBackAsync(null, true);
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
        /// Checks run in order and stop at the first failure, each showing one dialog: current
        /// password (only when required), email (only in recovery), new password, confirmation,
        /// equality, then the rules of PasswordValidityService. Exceptions are logged and rethrown
        /// to Save's handler.
        /// </summary>
        private bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(CurrentPassword) && IsCurrentPasswordRequired)
                {
                    CoreMessageDialog.Show(Translator.Translate("CurrentPassword") + " " + Translator.Translate("IsRequired"), "", "OK");
                    return false;
                }

                if(string.IsNullOrEmpty(Email.Trim()) && IsRecoveryMode)
                {
                    CoreMessageDialog.Show(Translator.Translate("Email") + " " + Translator.Translate("IsRequired"), "", "OK");
                    return false;
                }

                if (string.IsNullOrEmpty(NewPassword))
                {
                    CoreMessageDialog.Show(Translator.Translate("NewPassword") + " " + Translator.Translate("IsRequired"), "", "OK");
                    return false;
                }

                if (string.IsNullOrEmpty(ConfirmPassword))
                {
                    CoreMessageDialog.Show(Translator.Translate("ConfirmPassword") + " " + Translator.Translate("IsRequired"), "", "OK");
                    return false;
                }

                // Ordinal, case-sensitive comparison: for example, "Secret1" and "secret1" fail
                // here.
                if (NewPassword != ConfirmPassword)
                {
                    CoreMessageDialog.Show(Translator.Translate("MSG_ConfirmPasswordError"), "", "OK");
                    return false;
                }

                PasswordValidityService passwordValidityService = new PasswordValidityService();

                List<string> warnings = new List<string>();
                // The service fills warnings through ref, and all of them are shown together in
                // one dialog when the password is rejected.
                if (!passwordValidityService.Validate(NewPassword, ref warnings))
                {
                    CoreMessageDialog.Show(warnings, "", "OK");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        private async void ValidateEmail()
        {
            if (IsBusy)
                return;

            try
            {
                IsLoading = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
            finally
            {
                IsLoading = false;
            }
        }

        #endregion
    }
}
