/*
 * Wraps the loyalty member endpoints of the API. Each request method builds its URI from the
 * configured API connection string, this service's route prefix and an action name, then sends the
 * call through the shared request provider. The member's identity is either read from
 * App.SettingsService or passed in by the caller. Each request method logs any exception through
 * ExceptionHandler and rethrows it, so callers still see the failure. UpdateProfileAsync also
 * brings push-notification registration in line with the saved profile.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class LoyaltyMemberService : BaseDataService<LoyaltyMember>, ILoyaltyMemberService
    {
        /// <summary>
        /// Hands the shared request provider and this service's route to the base data service.
        /// </summary>
        public LoyaltyMemberService(IRequestProvider requestProvider) : base(requestProvider, "api/LoyaltyMember") { }

        /// <summary>
        /// Loads the signed-in member's profile by passing the stored member GUID as a parameter to
        /// the GetProfile endpoint, through the base class helper.
        /// </summary>
        public async Task<LoyaltyMember> GetProfileAsync()
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "GetProfile");
                // The GUID is read from settings on every call, so the result follows whichever
                // member is currently stored.
                var loyaltyMemberGUID = App.SettingsService.LoyaltyMemberGUID;
                return await GetItemLiveAsync_WithParams(uri, loyaltyMemberGUID);
            }
            catch (Exception ex)
            {
                // Logging happens here, and rethrowing keeps the failure visible to the caller.
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Looks a member up by email: the address is wrapped as RequestParameter.SearchText and
        /// posted to GetByMail.
        /// </summary>
        public async Task<LoyaltyMember> GetByMailAsync(string email)
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "GetByMail");
                var request = new RequestParameter() { SearchText = email};
                return await _requestProvider.PostAsync<LoyaltyMember, RequestParameter>(uri, request);
            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sends the same payload as GetByMailAsync but to CheckEmail, with canShowToast set to
        /// false so the request provider does not show its own toast.
        /// </summary>
        public async Task<LoyaltyMember> CheckEmailAsync(string email)
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "CheckEmail");
                var request = new RequestParameter() { SearchText = email};
                return await _requestProvider.PostAsync<LoyaltyMember, RequestParameter>(uri, request, canShowToast: false);
            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts the whole member object to UpdateProfile and returns the server's result
        /// unchanged, including failures.
        /// </summary>
        public async Task<LoyaltyMemberUpdateProfileResult> UpdateProfileAsync(LoyaltyMember loyaltyMember)
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "UpdateProfile");
                var res = await _requestProvider.PostAsync<LoyaltyMemberUpdateProfileResult, LoyaltyMember>(uri, loyaltyMember);
                // Registration is only touched when a result came back and reports success, so a
                // failed update leaves notification registration as it was.
                if (res != null && res.IsSuccess)
                {
                    // A device that is not logged in is neither registered nor deregistered, even
                    // when the saved preference allows push notifications.
                    if(App.SettingsService.IsLoggedIn)
                    {
                        // Uses the flag from the member the server returned, not the one sent, so
                        // registration follows what was actually saved.
                        if (res.LoyaltyMember.ReceivePushNotification)
                        {
                            AzureNotificationFunctions.RegisterAzureNotification();
                        }
                        else
                        {
                            AzureNotificationFunctions.DeregisterAzureNotification();
                        }
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts the change-password parameter as given and returns the typed result.
        /// </summary>
        public async Task<LoyaltyMemberChangePasswordResult> ChangePasswordAsync(LoyaltyMemberChangePasswordParameter param)
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "ChangePassword");
                return await _requestProvider.PostAsync<LoyaltyMemberChangePasswordResult,LoyaltyMemberChangePasswordParameter>(uri, param);
            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts the PIN change with canShowToast set to false, leaving the caller to report the
        /// outcome.
        /// </summary>
        public async Task<LoyaltyMemberChangePinResult> ChangePinAsync(LoyaltyMemberChangePinParameter param)
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "ChangePin");
                return await _requestProvider.PostAsync<LoyaltyMemberChangePinResult,LoyaltyMemberChangePinParameter>(uri, param, canShowToast: false);
            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reuses the change-PIN parameter with only LoyaltyMemberGUID set, and posts it to
        /// RequestNewOtpPin. The reply is read as a change-PIN result.
        /// </summary>
        public async Task<LoyaltyMemberChangePinResult> RequestNewOtpPinAsync(Guid loyaltyMemberGUID)
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "RequestNewOtpPin");
                var param = new LoyaltyMemberChangePinParameter() { LoyaltyMemberGUID = loyaltyMemberGUID};
                return await _requestProvider.PostAsync<LoyaltyMemberChangePinResult,LoyaltyMemberChangePinParameter>(uri, param, canShowToast: false);
            }
            catch (Exception ex)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Pages through transaction history: skip is the number of entries passed over and take is
        /// the page size. For example, skip 20 and take 10 fetch the third page of ten.
        /// </summary>
        public async Task<List<LoyaltyTransactionHistory>> GetTransactionHistoryAsync(int skip, int take)
        {
            try
            {
                var parameter = new LoyaltyTransactionHistoryParameter
                {
                    Skip = skip,
                    Take = take
                };

                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "GetTransactionHistory");
                return await _requestProvider.PostAsync<List<LoyaltyTransactionHistory>, LoyaltyTransactionHistoryParameter>(uri, parameter);
            }
            catch (Exception e)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Fetches the wallet balance with a GET, appending the stored member GUID as the last path
        /// segment.
        /// </summary>
        public async Task<WalletBalance> GetWalletBalanceAsync()
        {
            try
            {
                var loyaltyMemberGUID = App.SettingsService.LoyaltyMemberGUID;
                // When no member GUID is stored, an empty segment is substituted so CombineUri
                // never receives null.
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "GetWalletBalance", loyaltyMemberGUID ?? "");
                return await _requestProvider.GetAsync<WalletBalance>(uri);
            }
            catch (Exception e)
            {
                JalteTo.Mobile.Core.Exceptions.ExceptionHandler.LogException(e);
                throw e;
            }
        }

    }
}
