/*
 * Handles recovering a forgotten PIN by email. ValidateEmail looks up the member: for an approved
 * member who must change the PIN, it requests a new PIN by mail and returns to login; otherwise it
 * marks the email as validated. Save checks the inputs and the member's status. For a member
 * awaiting OTP, Save either opens the OTP modal or, when an OTP result is already successful,
 * submits the hashed PIN. InitializeAsync receives that OTP result and calls Save again. OTPResult
 * is the shared state between these calls, and Save's finally block clears it, so each successful
 * OTP serves one attempt.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using GaltaDor.Services;
using GaltaDor.Models;
using GaltaDor.Views;

namespace GaltaDor.ViewModels
{
    public class ForgotPinViewModel : ViewModelBase
    {
        #region "Properties" 

        private string _newPIN;
        private string _confirmPIN;
        private string _otp;
        private string _email;
        private bool _isEmailValidated;

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string NewPIN
        {
            get
            {
                return _newPIN;
            }
            set
            {
                _newPIN = value;
                OnPropertyChanged(nameof(NewPIN));
            }
        }

        public string ConfirmPIN
        {
            get
            {
                return _confirmPIN;
            }
            set
            {
                _confirmPIN = value;
                OnPropertyChanged(nameof(ConfirmPIN));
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
                OnPropertyChanged(nameof(OTP));
            }
        }

        public bool IsEmailValidated
        {
            get { return _isEmailValidated; }
            set
            {
                _isEmailValidated = value;
                OnPropertyChanged(nameof(IsEmailValidated));
            }
        }

        /// <summary>
        /// Set by InitializeAsync when navigation brings back an OTP outcome; read by Save and
        /// reset to null when Save finishes.
        /// </summary>
        public OTPResult OTPResult { get; set; }

        private readonly IOTPService OTPService;
        private readonly ILoyaltyMemberService LoyaltyMemberService;


        #endregion

        #region "Commands"

        public ICommand CommandSave => new Command(() =>
        {
            Save();
        });

        public ICommand CommandCancel => new Command(() =>
        {
            Cancel();
        });

        public ICommand CommandValidateEmail => new Command(() =>
        {
            ValidateEmail();
        });

        #endregion

        #region "Constructors"
        public ForgotPinViewModel(INavigationService navigationService, IOTPService otpService, ILoyaltyMemberService loyaltyMemberService) : base(navigationService)
        {
            OTPService = otpService;
            LoyaltyMemberService = loyaltyMemberService;
        }

        #endregion

        #region "Methods"
        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // An OTP result keeps the email and PINs already entered, so Save can resubmit
                // them. Any other parameter resets the fields and clears the stored OTP outcome.
                if (navigationData is OTPResult)
                {
                    OTPResult = (OTPResult)navigationData;

                    // Only a successful OTP triggers the save; a failed one just stores the
                    // result, which the next Save call sees as not successful.
                    if (OTPResult.IsSuccessful)
                    {
                        Save();
                    }
                }
                else
                {
                    OTPResult = null;
                    ResetFields();

                    // A string parameter prefills the email after the reset.
                    if (navigationData is string)
                    {
                        Email = (string)navigationData;
                    }
                }

                return base.InitializeAsync(navigationData);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Leaves OTP untouched. Strings are set to empty rather than null, so the later
        /// Email.Trim() calls have a value to work on.
        /// </summary>
        private void ResetFields()
        {
            try
            {
                this.Email = string.Empty;
                this.NewPIN = string.Empty;
                this.ConfirmPIN = string.Empty;
                this.IsEmailValidated = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private async void Save()
        {
            if (IsBusy)
                return;

            try
            {
                // IsBusy is set before validation, so an early return still passes through finally
                // and releases the flag.
                IsBusy = true;

                if (!Validate()) return;

                IsLoading = true;

                LoyaltyMemberChangePinParameter loyaltyMemberChangePinParameter = new LoyaltyMemberChangePinParameter();

                // Recovery mode is always set, since this path has no current PIN to supply.
                loyaltyMemberChangePinParameter.IsRecoveryMode = true;

                // The trimmed email is used both for the lookup and in the not-found message.
                LoyaltyMember loyaltyMember = await LoyaltyMemberService.CheckEmailAsync(Email.Trim());

                // Statuses are checked in order: no member, then awaiting approval, then awaiting
                // OTP. Any other status falls through every branch, and Save ends with no message.
                if (loyaltyMember == null)
                {
                    CoreMessageDialog.Show(string.Format(Translator.Translate("EmailUserAccountNotFound"), Email.Trim()), "", "OK");
                    return;
                }
                else if (loyaltyMember.SystemStatusID == (int)Enumerations.SystemStatus.RequireApproval)
                {
                    CoreMessageDialog.Show(Translator.Translate("MSG_RegistrationInReview"), Translator.Translate("MSG_RegistrationInReview_Title"), "OK");
                    return;
                }
                else if (loyaltyMember.SystemStatusID == (int)Enumerations.SystemStatus.AwaitingOTP)
                {
                    // Without a successful OTP result, the else branch opens the OTP modal with
                    // the member's stored email; the PIN is submitted only on the Save call made
                    // after the modal reports success.
                    if (this.OTPResult != null && this.OTPResult.IsSuccessful)
                    {
                        loyaltyMemberChangePinParameter.LoyaltyMemberGUID = loyaltyMember.GUID;
                        loyaltyMemberChangePinParameter.LoyaltyMemberID = loyaltyMember.LoyaltyMemberID;
                        // Both PIN entries are hashed with the same key, so the service receives
                        // the new PIN and its confirmation in the same form.
                        loyaltyMemberChangePinParameter.NewPinEnc = Encryption.GenerateHash(NewPIN, Definitions.PasswordKey);
                        loyaltyMemberChangePinParameter.ConfirmPinEnc = Encryption.GenerateHash(ConfirmPIN, Definitions.PasswordKey);

                        LoyaltyMemberChangePinResult changePinResult = await LoyaltyMemberService.ChangePinAsync(loyaltyMemberChangePinParameter);

                        if (changePinResult != null)
                        {
                            if (changePinResult.IsSuccessful)
                            {
                                // Loading is turned off before the awaited dialog so the indicator
                                // does not stay over the message.
                                IsLoading = false;

                                await CoreMessageDialog.ShowAsync(Translator.Translate("PinHasBeenChangedLogin"), "", "OK");

                                // Replacing MainPage makes a fresh login page the app's root,
                                // leaving the recovery screens behind.
                                Application.Current.MainPage = new NavigationPage(new LoginView());
                            }
                            else if (!changePinResult.IsCurrentPinValid)
                            {
                                CoreMessageDialog.Show(Translator.Translate("CurrentPinInvalid"), "", "OK");
                            }
                            else if (!changePinResult.IsOTPValid)
                            {
                                CoreMessageDialog.Show(Translator.Translate("MSG_InvalidOTP"), "", "OK");
                            }
                            else
                            {
                                CoreMessageDialog.Show(Translator.Translate("MSG_ErrorOccured"), "", "OK");
                            }
                        }
                        else
                        {
                            // A null response shows the generic error from the resource class
                            // instead of the translator.
                            CoreMessageDialog.Show(AppResources.MSG_ErrorOccured, "", "OK");
                        }
                    }
                    else
                    {
                        await NavigateToModalAsync<OTPViewModel>(loyaltyMember.Email);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                IsLoading = false;
                IsBusy = false;
                // Clearing the stored OTP outcome here means a later Save asks for a new OTP
                // rather than reusing this one.
                this.OTPResult = null;
            }

        }

        /// <summary>
        /// Only honours IsBusy and does not set it, so a pending Save blocks cancelling but a
        /// pending cancel does not block Save.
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
        /// Returns false at the first failing check after showing its message; the order is email,
        /// new PIN, confirmation, then match.
        /// </summary>
        private bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(Email.Trim()))
                {
                    CoreMessageDialog.Show($"{Translator.Translate("Email")} {Translator.Translate("IsRequired")}", "", "OK");
                    return false;
                }

                if (string.IsNullOrEmpty(NewPIN))
                {
                    CoreMessageDialog.Show($"{Translator.Translate("NewPassword")} {Translator.Translate("IsRequired")}", "", "OK");
                    return false;
                }

                if (string.IsNullOrEmpty(ConfirmPIN))
                {
                    CoreMessageDialog.Show($"{Translator.Translate("ConfirmPassword")} {Translator.Translate("IsRequired")}", "", "OK");
                    return false;
                }

                // The comparison is exact and untrimmed. For example, "1234" and "1243" pass both
                // required checks and fail here; likewise "1234 " with a trailing space differs
                // from "1234".
                if (NewPIN != ConfirmPIN)
                {
                    CoreMessageDialog.Show(Translator.Translate("MSG_ConfirmPasswordError"), "", "OK");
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

        /// <summary>
        /// Checks IsBusy but sets only IsLoading, so it does not block a Save started while it
        /// runs.
        /// </summary>
        private async void ValidateEmail()
        {
            if (IsBusy)
                return;

            try
            {
                IsLoading = true;

                if (string.IsNullOrEmpty(Email.Trim()))
                {
                    CoreMessageDialog.Show($"{Translator.Translate("Email")} {Translator.Translate("IsRequired")}", "", "OK");
                    return;
                }

                LoyaltyMember loyaltyMember = await LoyaltyMemberService.CheckEmailAsync(Email.Trim());

                if (loyaltyMember == null)
                {
                    CoreMessageDialog.Show(Translator.Translate("MSG_UserNotFound"), Translator.Translate("MSG_UserNotFound_Title"), "OK");
                    return;
                }

                // The numeric status is cast straight to the enumeration, so any value not handled
                // below, known or unknown, reaches the default case and does nothing.
                Enumerations.SystemStatus systemStatus = (Enumerations.SystemStatus)loyaltyMember.SystemStatusID;

                switch (systemStatus)
                {
                    case Enumerations.SystemStatus.Approved:
                        // A member who must change the PIN gets a new one by mail; when this
                        // request fails or returns null, no message is shown and the screen stays
                        // as it is.
                        if (loyaltyMember.ChangePINRequired)
                        {
                            //Send OTP
                            GaltaDor.Models.LoyaltyMemberChangePinResult loyaltyMemberChangePinResult = await LoyaltyMemberService.RequestNewOtpPinAsync(loyaltyMember.GUID);

                            if (loyaltyMemberChangePinResult != null && loyaltyMemberChangePinResult.IsSuccessful)
                            {
                                //Confirm
                                await CoreMessageDialog.ShowAsync(string.Format(Translator.Translate("MSG_PinSentByMail"), loyaltyMember.Email), Translator.Translate("MSG_PinSentByMail_Title"), "OK");

                                // Fields are reset before the root page is replaced with the login
                                // page.
                                ResetFields();

                                Application.Current.MainPage = new NavigationPage(new LoginView());
                            }

                        }
                        else
                        {
                            // Approved members with no forced change are only marked as validated
                            // here; the PIN itself is sent later by Save.
                            IsEmailValidated = true;
                        }
                        break;
                    case Enumerations.SystemStatus.RequireApproval:
                        CoreMessageDialog.Show(Translator.Translate("MSG_RegistrationInReview"), Translator.Translate("MSG_RegistrationInReview_Title"), "OK");
                        break;
                    default:
                        break;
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

        #endregion
    }
}
