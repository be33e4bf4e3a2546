/*
 * Reads and updates the member's notification inbox through endpoints under
 * "api/MobileNotification/Mobile". Most requests are a MobileNotification_Parameter carrying the
 * member ID from App.SettingsService, posted to an action path built from the API connection
 * string and this route. GetItemLiveAsync overrides the base lookup to use the Detail action. Each
 * method logs any exception and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class MobileNotificationService : BaseDataService<MobileNotification>, IMobileNotificationService
    {
        public MobileNotificationService( IRequestProvider requestProvider) : base(requestProvider, "api/MobileNotification/Mobile") { }

        /// <summary>
        /// Fetches one page of the inbox. Skip is the number of entries passed over, and take
        /// defaults to 0 when omitted and is sent as is.
        /// </summary>
        public async Task<List<MobileNotification>> GetInboxLiveAsync(int skip, int take = 0)
        {
            try
            {
                var request = new MobileNotification_Parameter
                {
                    Skip = skip,
                    LoyaltyMemberID = App.SettingsService.LoyaltyMemberID,
                    Take = take
                };

                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "Inbox");
                return await _requestProvider.PostAsync<List<MobileNotification>, MobileNotification_Parameter>(uri, request);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        public async Task<bool> UpdateReadLiveAsync(int mobileNotificationDetailID)
        {
            try
            {
                // ReadAt is stamped with the device's local time and offset when the request is
                // built.
                var request = new MobileNotification_Parameter
                {
                    LoyaltyMemberID = App.SettingsService.LoyaltyMemberID,
                    ReadAt = DateTimeOffset.Now,
                    MobileNotificationDetailID = mobileNotificationDetailID
                };

                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "UpdateRead");
                // The single-type PostAsync reads the reply back as the same parameter type, which
                // is then checked against the request.
                var result = await _requestProvider.PostAsync<MobileNotification_Parameter>(uri, request);

                // Success means the echoed detail ID matches the one requested. For example, a
                // request for 42 answered with 42 gives true, while a null reply or 41 gives
                // false.
                if (result != null && result.MobileNotificationDetailID == mobileNotificationDetailID)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Replaces the base item lookup with a POST to Detail that also carries the member ID.
        /// </summary>
        public override async Task<MobileNotification> GetItemLiveAsync(int mobileNotificationID)
        {
            try
            {
                var request = new MobileNotification_Parameter
                {
                    MobileNotificationID = mobileNotificationID,
                    LoyaltyMemberID = App.SettingsService.LoyaltyMemberID
                };

                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "Detail");
                return await _requestProvider.PostAsync<MobileNotification, MobileNotification_Parameter>(uri, request);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Posts with no body and returns the integer reply as the unread count.
        /// </summary>
        public async Task<int> GetUnreadCount()
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "UnreadCount");
                return await _requestProvider.PostAsync<int>(uri, null);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Posts with no body to MarkAllAsRead and returns the server's integer reply unchanged.
        /// </summary>
        public async Task<int> MarkAllAsRead()
        {
            try
            {
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, "MarkAllAsRead");
                return await _requestProvider.PostAsync<int>(uri, null);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

    }
}
