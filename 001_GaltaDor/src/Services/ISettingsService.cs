/*
 * App-wide settings. Holds login and guest state, tenant and server connection values, member
 * profile fields, auth tokens, location, notification preferences and the selected theme. Generic
 * key-value accessors are offered as well. Login, Logout, SetGuestUser and SetLoyaltyMember act on
 * the whole user state rather than on a single field. The tag methods work with notification tags
 * as Guids and strings. Several members hold passwords, keys and tokens, so how an implementation
 * persists them matters to callers.
 */
using System;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface ISettingsService
    {
        bool IsLoggedIn { get; set; }

        bool IsGuestUser { get; set; }

        string Identifier { get; set; }

        string Password { get; set; }

        string TenantGUID { get; set; }

        string DomainName { get; set; }

        string ServerName { get; set; }

        string DatabaseName { get; set; }

        string ServerUserName { get; set; }

        string ServerPassword { get; set; }

        /// <summary>
        /// These three members are obsolete with the error flag, so any use fails to compile. The
        /// backend resolves the hub details from TenantGUID instead.
        /// </summary>
        [Obsolete("NotificationHubName is retrieved on backend based on TenantGUID", true)]
        string NotificationHubName { get; set; }

        [Obsolete("AzureNotificationHub_ListenConnectionString is retrieved on backend based on TenantGUID", true)]
        string AzureNotificationHub_ListenConnectionString { get; set; }

        [Obsolete("AzureNotificationHub_FullConnectionString is retrieved on backend based on TenantGUID", true)]
        string AzureNotificationHub_FullConnectionString { get; set; }

        string UrlTermsAndConditions { get; set; }

        string UrlPrivacyPolicy { get; set; }

        bool IsModuleLoyalty { get; set; }

        bool IsModuleBcard { get; set; }

        string FacebookId { get; set; }

        string GoogleId { get; set; }

        string AppleId { get; set; }

        string FirstName { get; set; }

        string LastName { get; set; }

        string FullName { get; set; }

        string Nickname { get; set; }

        string Email { get; set; }

        string Mobile { get; set; }

        string ImageURL { get; set; }

        string LoyaltyMemberGUID { get; set; }

        int LoyaltyMemberID { get; set; }

        string LoyaltyMemberSessionGUID { get; set; }

        string ApiConnectionString { get; set; }

        string WebBackOfficeConnectionString { get; set; }

        string DocumentIntelligenceEndpoint { get; set; }

        string DocumentIntelligenceKey { get; set; }

        string VisionEndpoint { get; set; }

        string VisionKey { get; set; }

        string AccessToken { get; set; }

        string RefreshToken { get; set; }

        /// <summary>
        /// Nullable, so a missing expiry can be told apart from any set time.
        /// </summary>
        DateTime? TokenExpiryDateTime { get; set; }

        string AuthIdToken { get; set; }

        /// <summary>
        /// Both coordinates are nullable, so "no stored position" is distinct from a position at
        /// zero.
        /// </summary>
        double? Latitude { get; set; }

        double? Longitude { get; set; }

        bool AllowGpsLocation { get; set; }

        bool IsWatcherListeningOnSleep { get; set; }

        string AzureNotificationToken { get; set; }

        string AzureNotificationTags { get; set; }

        bool ReceiveNotification { get; set; }

        bool ReceivePushNotification { get; set; }

        int NotificationTypeID { get; set; }

        bool ChangePINRequired { get; set; }

        string PIN { get; set; }

        string SelectedThemeName { get; set; }
        /// <summary>
        /// The typed reads are overloaded for bool and string, and each takes a fallback default
        /// value.
        /// </summary>
        bool GetValueOrDefault(string key, bool defaultValue);

        string GetValueOrDefault(string key, string defaultValue);

        /// <summary>
        /// The writes are async, unlike the reads above, and their bool and string overloads mirror
        /// those reads.
        /// </summary>
        System.Threading.Tasks.Task AddOrUpdateValue(string key, bool value);

        System.Threading.Tasks.Task AddOrUpdateValue(string key, string value);

        void SetGuestUser();

        void SetLoyaltyMember(LoyaltyMember loyaltyMember);

        void Login(LoyaltyMemberSession userSession);

        void Logout();

        /// <summary>
        /// Tags are passed in as any number of Guids, but GetAzureNotificationTags returns them as
        /// a string array.
        /// </summary>
        void AddAzureNotificationTags(params Guid[] guidTags);

        void ClearAzureNotificationTags();

        String[] GetAzureNotificationTags();

    }
}
