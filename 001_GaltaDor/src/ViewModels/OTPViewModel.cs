/*
 * Drives a four-box one-time-code screen. When navigated to with an email string, it asks the OTP
 * service to generate a code for that email and this device. On Submit it joins the four boxes
 * into one number and asks the service to validate it. A valid result goes back to the previous
 * page through GoBackAsync, and leaving without a parameter sends back an OTPResult with
 * IsSuccessful false. The boxes are cleared at construction, after a failed check and whenever the
 * view disappears.
 */
using System;
using System.Windows.Input;
using GaltaDor.Models;
using GaltaDor.Services;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using Xamarin.Forms;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Exceptions;

namespace GaltaDor.ViewModels
{
    public class OTPViewModel : ViewModelBase
    {
        /// <summary>
        /// Each field holds one entry box of the code; Submit concatenates them in the order OTP1,
        /// OTP2, OTP3, OTP4.
        /// </summary>
        private string _otp1;
        private string _otp3;
        private string _otp2;
        private string _otp4;
        private string _email;

        readonly IOTPService OTPService;

        public string OTP1
        {
            get
            {
                return _otp1;
            }
            set
            {
                _otp1 = value;
                OnPropertyChanged(nameof(OTP1));
            }
        }
        public string OTP2
        {
            get
            {
                return _otp2;
            }
            set
            {
                _otp2 = value;
                OnPropertyChanged(nameof(OTP2));
            }
        }
        public string OTP3
        {
            get
            {
                return _otp3;
            }
            set
            {
                _otp3 = value;
                OnPropertyChanged(nameof(OTP3));
            }
        }
        public string OTP4
        {
            get
            {
                return _otp4;
            }
            set
            {
                _otp4 = value;
                OnPropertyChanged(nameof(OTP4));
            }
        }
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// A new Command is built on each read of this property; double taps are stopped by the
        /// IsBusy check inside Submit, not by the command.
        /// </summary>
        public ICommand CommandVerify { get { return new Command(() => Submit()); } }

        public OTPViewModel(INavigationService navigationService, IOTPService otpService) : base(navigationService)
        {
            try
            {
                OTPService = otpService;

                // Starting with empty boxes means Submit returns early until all four have been
                // filled.
                ClearOTP();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                // Only a string argument triggers code generation; any other navigation data
                // leaves Email unset and no code is requested.
                string email = navigationData as string;
                if (email != null)
                {
                    Email = email;

                    // GenerateOTP is async void and not awaited, so base initialization runs while
                    // the request is still in flight; its errors are handled inside GenerateOTP.
                    GenerateOTP();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            await base.InitializeAsync(navigationData);
        }

        public async override Task GoBackAsync(object parameter = null, bool isAnimated = true)
        {
            try
            {
                // A null parameter means the page was left without a verified code; replacing it
                // with a failed OTPResult lets the caller tell that apart from success.
                if (parameter == null)
                {
                    parameter = new OTPResult() { IsSuccessful = false };
                }

                await base.GoBackAsync(parameter, isAnimated);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public override void OnViewDisappearing()
        {
            try
            {
                base.OnViewDisappearing();

                // Clearing here means a code typed earlier is not shown again if the page
                // reappears.
                ClearOTP();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        private async void GenerateOTP()
        {
            try
            {
                // Only the device id and the email are filled in; Mobile is sent as null.
                OTPModel model = new OTPModel()
                {
                    DeviceUniqueID = Functions.GetDeviceUniqueId(),
                    Email = Email,
                    Mobile = null,
                };

                OTPResult result = await OTPService.Generate_OTP(model);
                // A missing or unsuccessful result shows a message and then leaves the page
                // through GoBackAsync() without a parameter, which sends back the failed OTPResult
                // built there.
                if (result == null || !result.IsSuccessful)
                {
                    await CoreMessageDialog.ShowAsync(Translator.Translate("MSG_FailedToGenerateOTP"), "", "OK");
                    await GoBackAsync();
                    return;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public async void Submit()
        {
            // IsBusy stays true for the whole submission, including the awaited validation, so
            // repeated taps are ignored until the outer finally resets it.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                bool validOtp = false;

                // An empty box ends the submit silently; the outer finally still clears IsBusy.
                if (string.IsNullOrEmpty(OTP1) || string.IsNullOrEmpty(OTP2) || string.IsNullOrEmpty(OTP3) || string.IsNullOrEmpty(OTP4))
                    return;
                // Example: boxes "1", "2", "3" and "4" give "1234", which parses to 1234. A
                // non-digit in any box makes TryParse fail, and the submit ends without a message.
                string tmpOtp = OTP1 + OTP2 + OTP3 + OTP4;
                int intOtp = 0;
                if (!int.TryParse(tmpOtp, out intOtp))
                    return;

                try
                {
                    IsLoading = true;

                    OTPResult result = await OTPService.Validate_OTP(intOtp);

                    if (result != null)
                    {
                        // Expiry is checked before success, so an expired result shows the expired
                        // message whatever IsSuccessful says.
                        if (result.IsExpired)
                        {
                            CoreMessageDialog.Show(Translator.Translate("MSG_OTPExpired"), "", "OK");
                        }
                        else if (!result.IsSuccessful)
                        {
                            CoreMessageDialog.Show(Translator.Translate("MSG_InvalidOTP"), "", "OK");
                        }
                        else
                        {
                            validOtp = true;
                        }
                    }

                    // A null result also reaches the else branch: no message is shown and only the
                    // boxes are cleared.
                    if (validOtp)
                    {
                        // IsLoading is reset before navigating back, so the inner finally finds it
                        // already false.
                        IsLoading = false;

                        await GoBackAsync(result);
                        return;
                    }
                    else
                    {
                        // Clearing lets the user type a fresh code after an invalid, expired or
                        // missing result.
                        ClearOTP();
                    }

                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    if (IsLoading) IsLoading = false;
                }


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

        private void ClearOTP()
        {
            try
            {
                OTP1 = string.Empty;
                OTP2 = string.Empty;
                OTP3 = string.Empty;
                OTP4 = string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
