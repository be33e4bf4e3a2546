/*
 * Drives a screen that changes the member's PIN from a current PIN, a new PIN of at least four
 * characters and its confirmation. Save validates the input, hashes all three with HashKey, and
 * sends them with the member GUID and ID from App.SettingsService to ChangePinAsync. On success,
 * the new hash replaces both the stored password and the stored PIN. The page then goes back,
 * passing the LoyaltyMember received in InitializeAsync, and shows a confirmation. On failure, one
 * message is chosen from the result flags.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Services;
using Xamarin.Forms;
using GaltaDor.Models;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;

namespace GaltaDor.ViewModels
{
    public class ChangePinViewModel : JalteTo.Mobile.Core.Base.ViewModelBase
    {
        #region Private

        /// <summary>
        /// The PIN hash made with this key is written to both the Password and PIN settings after a
        /// successful change.
        /// </summary>
        private const string HashKey = Definitions.PasswordKey;

        private string _newPIN;
        private string _confirmPIN;
        private string _password;
        private string _currentPIN;

        private readonly ILoyaltyMemberService LoyaltyMemberService;

        #endregion

        #region Properties


        public string CurrentPIN
        {
            get
            {
                return _currentPIN;
            }
            set
            {
                _currentPIN = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from navigation data in InitializeAsync and handed back by GoBackAsync after a
        /// successful change; it stays null if the page was opened with other data.
        /// </summary>
        public LoyaltyMember LoyaltyMember { get; set; }
        #endregion

        #region Commands

        public ICommand CommandSave
        {
            get
            {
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
        #endregion

        #region Constructors

        public ChangePinViewModel(INavigationService navigationService
            , ILoyaltyMemberService loyaltyMemberService)
            : base(navigationService)
        {
            try
            {
            LoyaltyMemberService = loyaltyMemberService;

            // Exceptions during setup are handled rather than thrown, so construction still
            // completes.
            ResetFields();
        }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region Overrides

        public override Task InitializeAsync(object navigationData)
        {
            try
            {
                // Only a LoyaltyMember argument is kept; any other value leaves the property
                // unchanged.
                if (navigationData is LoyaltyMember)
                {
                    LoyaltyMember = (LoyaltyMember)navigationData;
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
        /// Clears the new, confirm and password fields; CurrentPIN keeps its value.
        /// </summary>
        private void ResetFields()
        {
            try
            {
                NewPIN = string.Empty;
                ConfirmPIN = string.Empty;
                Password = string.Empty;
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
                IsBusy = true;

                if (!Validate())
                    return;

                IsLoading = true;

                // Each value is hashed before it is sent; the result flags then report whether the
                // current PIN, the confirmation and the OTP were accepted.
                string newPinEncrypted = Encryption.GenerateHash(NewPIN, HashKey);
                string currentPinEncrypted = Encryption.GenerateHash(CurrentPIN, HashKey);
                string confirmPinEncrypted = Encryption.GenerateHash(ConfirmPIN, HashKey);

                // Guid.Parse throws a FormatException if the stored GUID string is malformed. The
                // catch below then handles it, and no request is sent. IsRecoveryMode is always
                // false for a PIN change here.
                var result = await LoyaltyMemberService.ChangePinAsync(new LoyaltyMemberChangePinParameter()
                {
					LoyaltyMemberGUID=Guid.Parse(App.SettingsService.LoyaltyMemberGUID),
                    LoyaltyMemberID = App.SettingsService.LoyaltyMemberID,
                    NewPinEnc = newPinEncrypted,
                    CurrentPinEnc = currentPinEncrypted,
                    ConfirmPinEnc = confirmPinEncrypted,
                    IsRecoveryMode = false
                });

                if (result != null)
                {
                    if (result.IsSuccessful)
                    {
                        // After a change, the new PIN hash is stored as the password as well as
                        // the PIN, so both settings hold the same value.
                        App.SettingsService.Password = newPinEncrypted;
                        App.SettingsService.PIN = newPinEncrypted;

                        // The member is passed back first, and the confirmation is shown after
                        // navigating back.
                        await GoBackAsync(LoyaltyMember,true);

                        CoreMessageDialog.Show(Translator.Translate("MSG_YourPinHasBeenChanged"), "", "OK");
                    }
                    else
                    {
                        IsLoading = false;
                        
                        // Flags are checked in the order current PIN, confirmation, OTP, so only
                        // the first failing reason is shown.
                        if (!result.IsCurrentPinValid)
                        {
                            CoreMessageDialog.Show(Translator.Translate("CurrentPinInvalid"), "", "OK");
                        }
                        else if (!result.IsConfirmPinValid)
                        {
                            CoreMessageDialog.Show(Translator.Translate("MSG_ConfirmPINError"), "", "OK");
                        }
                        else if (!result.IsOTPValid)
                        {
                            CoreMessageDialog.Show(Translator.Translate("MSG_InvalidOTP"), "", "OK");
                        }
                        else
                        {
                            CoreMessageDialog.Show(Translator.Translate("MSG_ErrorOccured"), "", "OK");
                            return;
                        }
                    }
                }
                else
                {
                    CoreMessageDialog.Show(JalteTo.Mobile.Core.Resources.AppResources.MSG_ErrorOccured, "", "OK");
                    return;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // IsLoading is reset on every path past the busy check, including validation
                // failures and exceptions.
                IsLoading = false;
            }
        }
        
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
        /// Stops at the first failure with one dialog. For example, NewPIN "123" fails the length
        /// check, "1234" with ConfirmPIN "1243" fails the equality check, and "1234" twice passes.
        /// An empty ConfirmPIN fails through the equality check, since there is no separate
        /// required check for it.
        /// </summary>
        private bool Validate()
        {
            try
            {
                if (string.IsNullOrEmpty(CurrentPIN))
                {
                    CoreMessageDialog.Show(Translator.Translate("CurrentPin") + " " + Translator.Translate("IsRequired"), "", "OK");
                    return false;
                }

                if (NewPIN.EmptyIfNull().Length < 4)
                {
                    CoreMessageDialog.Show(Translator.Translate("MSG_PINLengthError"), Translator.Translate("Invalid"), "OK");
                    return false;
                }

                if (NewPIN != ConfirmPIN)
                {
                    CoreMessageDialog.Show(Translator.Translate("MSG_ConfirmPINError"), "", "OK");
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
        #endregion
    }
}
