/*
 * A view model for a screen where a loyalty member sets a new PIN. Save validates the two entries,
 * hashes both with a shared key, and sends them to ChangePinAsync along with the member ID and
 * GUID from App.SettingsService. On success it clears the change-required flag, stores the hash as
 * both PIN and Password, and makes the app shell the main page. On failure it shows a dialog for
 * the first failing check. Cancel logs out and returns to a fresh login page, and both commands do
 * nothing while IsBusy is set.
 */
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Resources;
using JalteTo.Mobile.Core.Services;
using System;
using System.Windows.Input;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.Views;
using Xamarin.Forms;

namespace GaltaDor.ViewModels
{
	public class SetInitialPinViewModel : ViewModelBase
	{
		#region Fields

		/// <summary>
		/// Backing fields for the raw text the user enters; the properties raise change
		/// notifications so bound views stay in step.
		/// </summary>
		private string _newPIN;
		private string _confirmPIN;

        #endregion

        #region Properties

        public string NewPIN
        {
            get
            {
                return _newPIN;
            }
            set
            {
                _newPIN = value;
                OnPropertyChanged("NewPIN");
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
                OnPropertyChanged("ConfirmPIN");
            }
        }

        #endregion

        #region Services

        private readonly ILoyaltyMemberService LoyaltyMemberService;

        #endregion

        #region Commands

        /// <summary>
        /// Each read of this property builds a new Command that wraps the same method.
        /// </summary>
        public ICommand CommandSave => new Command(() => Save());
        public ICommand CommandCancel => new Command(() => Cancel());

        #endregion

        #region Constructor

        public SetInitialPinViewModel(INavigationService navigationService, ILoyaltyMemberService loyaltyMemberService) : base(navigationService)
        {
            try
            {
                LoyaltyMemberService = loyaltyMemberService;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replacing MainPage with a new NavigationPage on LoginView drops the current navigation
        /// stack after logout.
        /// </summary>
        private async void Cancel()
        {
            if (IsBusy)
                return;

            try
            {
                App.SettingsService.Logout();
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new LoginView());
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

        private async void Save()
        {
            LoyaltyMemberChangePinParameter loyaltyMemberChangePinParameter = null;
            if (IsBusy)
                return;

            try
            {
                // While IsBusy is set, repeated Save taps and Cancel return at their first check.
                IsBusy = true;

                // Validate shows its own message when it fails, so nothing more happens here in
                // that case.
                if (Validate())
                {
                    IsLoading = true;

                    loyaltyMemberChangePinParameter = new LoyaltyMemberChangePinParameter();
                    // Both entries are hashed with the same key, so the service receives hashes
                    // rather than the typed PIN.
                    loyaltyMemberChangePinParameter.NewPinEnc = Encryption.GenerateHash(NewPIN, Definitions.PasswordKey);
                    loyaltyMemberChangePinParameter.ConfirmPinEnc = Encryption.GenerateHash(ConfirmPIN, Definitions.PasswordKey);
                    loyaltyMemberChangePinParameter.LoyaltyMemberID = App.SettingsService.LoyaltyMemberID;
                    // Guid.Parse throws if the stored GUID text is not a valid GUID; the catch
                    // below hands that exception to ExceptionHandler.
                    loyaltyMemberChangePinParameter.LoyaltyMemberGUID = Guid.Parse(App.SettingsService.LoyaltyMemberGUID);

                    var result = await LoyaltyMemberService.ChangePinAsync(loyaltyMemberChangePinParameter);

                    if (result != null)
                    {
                        if (result.IsSuccessful)
                        {
                            IsLoading = false;

                            //Clear ChangePIN Required Flag
                            App.SettingsService.ChangePINRequired = false;

                            //Update Password / PIN Value
                            App.SettingsService.PIN = loyaltyMemberChangePinParameter.NewPinEnc;
                            // The new PIN hash is also saved as the password, so both settings
                            // hold the same value.
                            App.SettingsService.Password = loyaltyMemberChangePinParameter.NewPinEnc;

                            Application.Current.MainPage = new AppShellView();
                        }
                        else 
                        {
                            // Failures are checked in order: current PIN first, then OTP, then a
                            // generic error. Only the first matching message is shown.
                            if (!result.IsCurrentPinValid)
                            {
                                CoreMessageDialog.Show(Translator.Translate("CurrentPinInvalid"), "", "OK");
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
                        // A null result gets the generic error from AppResources directly, not
                        // through Translator.
                        CoreMessageDialog.Show(AppResources.MSG_ErrorOccured, "", "OK");
                    }
                    // Drops the reference to the parameter object that holds the hashes once the
                    // call is done.
                    loyaltyMemberChangePinParameter = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {                
                // IsLoading is cleared on every path, including failed validation and exceptions.
                IsLoading = false;
            }
        }

        private bool Validate()
        {
            try
            {
                // A PIN must be at least 4 characters. For example, "123" (length 3) shows the
                // length error, while "1234" goes on to the match check.
                if (NewPIN.EmptyIfNull().Length < 4)
                {
                    CoreMessageDialog.Show(Translator.Translate("MSG_PINLengthError"), Translator.Translate("Invalid"), "OK");
                    return false;
                }

                // String != compares ordinally, so "1234" against a null or "1235" confirmation
                // fails here.
                if (NewPIN != ConfirmPIN)
                {
                    CoreMessageDialog.Show(Translator.Translate("MSG_ConfirmPINError"), "", "OK");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged here and rethrown, so Save's catch also handles it.
                ExceptionHandler.LogException(ex);
                throw ex;
            }

        }

        #endregion
    }
}
