/*
 * Manages the member's server session. LoginAsync creates a session from the stored credentials,
 * LogoutAsync marks the current session inactive, and SignUpAsync submits a registration. Each one
 * records analytics events named in the order request (1), completed (2) and failed (3). Login and
 * logout keep local state in step through App.SettingsService: Login(session) runs on success, and
 * Logout() runs on a failed login and after a logout request whether or not the server call
 * succeeded. LoginAsync also drives loading dialogs and turns HTTP status codes into translated
 * messages.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using Newtonsoft.Json;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class LoyaltyMemberSessionService : ILoyaltyMemberSessionService
    {
        /// <summary>
        /// This is the only dependency. The route is kept in the constant below instead of a base
        /// class.
        /// </summary>
        private readonly IRequestProvider _requestProvider;

        /// <summary>
        /// Login and logout use this route directly, while sign-up appends "SignUp".
        /// </summary>
        private const string ApiUrlBase = "api/LoyaltyMemberSession";

        public LoyaltyMemberSessionService(IRequestProvider requestProvider)
        {
            try
            {
                _requestProvider = requestProvider;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Returns the deserialized session on success. When the request fails or nothing usable is
        /// parsed, it returns the still-null session after clearing local login state and, for
        /// known status codes, showing a message.
        /// </summary>
        public async Task<LoyaltyMemberSession> LoginAsync(Enumerations.SystemLoginType type)
        {
            try
            {
                Functions.Analytics_TrackEvent("Login_1_Request", null);

                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase);

                Guid.TryParse(App.SettingsService.LoyaltyMemberGUID, out Guid loyaltyMemberGUID);

                // A fresh session GUID is generated on the client for every attempt. Identifier
                // and Password come from settings, so they must be stored before this call.
                var param = new LoyaltyMemberSession()
                {
                    LoyaltyMemberSessionGUID = Guid.NewGuid(),
                    Identifier = App.SettingsService.Identifier,
                    Password = App.SettingsService.Password,
                    StatusID = (int)Enumerations.LoyaltyMemberSessionStatus.Active,
                    SystemLoginTypeID = (byte)type,
                };

                LoyaltyMemberSession session = null;

                CoreMessageDialog.ShowLoading(Translator.Translate("LOADING_SigningIn"));
                // The untyped PostAsync returns the raw response so its status code can be
                // inspected below. Toasts are suppressed because this method shows its own
                // dialogs.
                var res = await _requestProvider.PostAsync(uri, param, canShowToast: false);

                if (res != null && res.IsSuccessStatusCode)
                {
                    var serialized = await res.Content.ReadAsStringAsync();
                    // Deserializes on a thread-pool thread using the shared serializer settings,
                    // keeping the parsing work off the calling thread.
                    session = await Task.Run(() => JsonConvert.DeserializeObject<LoyaltyMemberSession>(serialized, RequestProvider.SerializerSettings));

                    // Success requires a parsed session carrying a session GUID. A missing body
                    // falls through to the failure path.
                    if (session?.LoyaltyMemberSessionGUID != null)
                    {
                        CoreMessageDialog.ShowLoading(Translator.Translate("LOADING_UserAccount"));
                        // Persists the session in settings before reporting completion, so later
                        // calls see the member as logged in.
                        App.SettingsService.Login(session);
                        Functions.Analytics_TrackEvent("Login_2_Completed", null);
                        return session;
                    }
                }

                Functions.Analytics_TrackEvent("Login_3_Failed", null);

                // Every failure path, including a null response, resets local login state before
                // any message is shown.
                App.SettingsService.Logout();

                // Maps status codes to messages: 403 account deactivated, 401 wrong password, 404
                // user not found, 426 registration in review, 408 OTP expired. Any other status,
                // such as 500, or a null response shows no dialog.
                if (res?.StatusCode == HttpStatusCode.Forbidden)
                {
                    await CoreMessageDialog.ShowAsync(Translator.Translate("MSG_UserAccountDeactivated"), Translator.Translate("MSG_UserAccountDeactivated_Title"), "OK");
                }
                else if (res?.StatusCode == HttpStatusCode.Unauthorized)
                {
                    await CoreMessageDialog.ShowAsync(Translator.Translate("MSG_WrongPassword"), Translator.Translate("MSG_WrongPassword_Title"), "OK");
                }
                else if (res?.StatusCode == HttpStatusCode.NotFound)
                {
                    await CoreMessageDialog.ShowAsync(Translator.Translate("MSG_UserNotFound"), Translator.Translate("MSG_UserNotFound_Title"), "OK");
                }
                else if (res?.StatusCode == HttpStatusCode.UpgradeRequired)
                {
                    await CoreMessageDialog.ShowAsync(Translator.Translate("MSG_RegistrationInReview"), Translator.Translate("MSG_RegistrationInReview_Title"), "OK");
                }
                else if (res?.StatusCode == HttpStatusCode.RequestTimeout)
                {
                    await CoreMessageDialog.ShowAsync(Translator.Translate("MSG_OTPExpired"), Translator.Translate("MSG_OTPExpired_Title"), "OK");
                }

                return session;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Asks the server to mark the current session Inactive with a PUT, then clears local login
        /// state.
        /// </summary>
        public async Task<LoyaltyMemberSession> LogoutAsync()
        {
            try
            {
                Functions.Analytics_TrackEvent("Logout_1_Request", null);

                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase);
                var param = new LoyaltyMemberSession()
                {
                    LoyaltyMemberSessionGUID = Guid.Parse(App.SettingsService.LoyaltyMemberSessionGUID.ToUpper()),
                    StatusID = (byte)Enumerations.LoyaltyMemberSessionStatus.Inactive,
                };

                // A null result is treated as a failed logout.
                var res = await _requestProvider.PutAsync<LoyaltyMemberSession>(uri, param, canShowToast: false);

                if (res == null)
                {
                    Functions.Analytics_TrackEvent("Logout_3_Failed", null);
                }

                // Local logout runs even when the server call returned null, so the device is
                // signed out either way.
                App.SettingsService.Logout();

                if (res != null)
                    Functions.Analytics_TrackEvent("Logout_2_Completed", null);

                return res;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Posts the sign-up data and returns the server's result. A null result is counted as a
        /// failure, and no local login takes place here.
        /// </summary>
        public async Task<LoyaltyMemberSignupResult> SignUpAsync(LoyaltyMemberSignup signUp)
        {
            try
            {
                Functions.Analytics_TrackEvent("SignUp_1_Request", null);

                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "SignUp");
                var res = await _requestProvider.PostAsync<LoyaltyMemberSignupResult, LoyaltyMemberSignup>(uri, signUp, canShowToast: false);
                if (res == null)
                {
                    Functions.Analytics_TrackEvent("SignUp_3_Failed", null);
                }
                else
                {
                    Functions.Analytics_TrackEvent("SignUp_2_Completed", null);
                }

                return res;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
    }
}
