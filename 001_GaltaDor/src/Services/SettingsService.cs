/*
 * Keeps the app's session, profile, backend endpoint, token, location, notification and theme
 * settings as typed properties over the Xamarin.Forms Application.Current.Properties dictionary.
 * Each getter goes through a typed GetValueOrDefault overload that returns the stored value or
 * that property's own default. Each setter goes through AddOrUpdateValue, which stores the value
 * (or removes the key for null) and starts an asynchronous save that the setters do not await.
 * Login, SetGuestUser, SetLoyaltyMember and Logout write groups of these properties together, and
 * also set App.LocalDatabase and call the notification registration helpers. Notification tags
 * live under one key as a single JSON array of GUIDs. The session and tag methods log exceptions
 * through ExceptionHandler and rethrow them, while failed saves and removals are only written to
 * the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalteTo.Mobile.Core;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Extensions;
using Newtonsoft.Json;
using GaltaDor.LocalDatabases;
using GaltaDor.Models;
using GaltaDor.ViewModels;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace GaltaDor.Services
{
    /// <inheritdoc cref="ISettingsService" />
    public class SettingsService : ISettingsService
    {
        #region Constant Fields

        /// <summary>
        /// Each string is the key a setting is stored under in Application.Current.Properties.
        /// Renaming a constant or property is harmless, but changing a key string leaves the
        /// previously saved value unreachable, so the property silently returns its default.
        /// </summary>
        private const string IdIsLoggedIn = "id_isloggedin";               
        private const string IdIsGuestUser = "id_isguestuser";
        private const string IdUserAccountGUID = "id_useraccountguid";
        private const string IdIdentifier = "id_identifier";
        private const string IdPassword = "id_password";
        private const string IdTenantGUID = "id_tenantguid";
        private const string IdTenantID = "id_tenantid";
        private const string IdDomainName = "id_domainname";
        private const string IdServerName = "id_servername";
        private const string IdDatabaseName = "id_databasename";
        private const string IdServerUserName = "id_serverusername";
        private const string IdServerPassword = "id_serverpassword";
        /// <summary>
        /// These three keys are used only by members marked Obsolete with the error flag set, so
        /// any code that reads or writes those members fails to compile.
        /// </summary>
        private const string IdGlobalNotificationChannel = "id_GlobalNotificationChannel";  
        private const string IdAzureNotificationHub_ListenConnectionString = "id_AzureNotificationHub_ListenConnectionString";         
        private const string IdAzureNotificationHub_FullConnectionString = "id_AzureNotificationHub_FullConnectionString";                 
        private const string IdUrlTermsAndConditions = "id_UrlTermsAndConditions";                
        private const string IdUrlPrivacyPolicy = "id_UrlPrivacyPolicy";

        private const string IdIsModuleLoyalty = "id_IsModuleLoyalty";
        private const string IdIsModuleBcard = "id_IsModuleBcard";

        private const string IdFacebookId = "id_facebookid";
        private const string IdGoogleId = "id_googleid";
        private const string IdAppleId = "id_appleid";
        private const string IdFirstName = "id_firstname";
        private const string IdLastName = "id_lastname";
        private const string IdFullName = "id_fullname";
        private const string IdNickname = "id_nickname";
        private const string IdImageURL = "id_imageurl";
        private const string IdEmail = "id_email";
        private const string IdMobile = "id_mobile";
        /// <summary>
        /// This key backs LoyaltyMemberID, and IdUserGUID below backs LoyaltyMemberGUID. The stored
        /// key strings, not the property names, decide which saved value is read.
        /// </summary>
        private const string IdUserID = "id_userid";   
        
        private const string IdApiConnectionString = "id_apiconnectionString";
        private const string IdWebBackOfficeConnectionString = "id_webbackofficeconnectionstring";        
        private const string IdDocumentIntelligenceEndpoint = "id_documentintelligenceendpoint";
        private const string IdDocumentIntelligenceKey = "id_documentintelligencekey";
        private const string IdVisionEndpoint = "id_visionendpoint";
        private const string IdVisionKey = "id_visionkey";

        private const string IdUserGUID = "id_userguid";
        private const string IdLoyaltyMemberSessionGUID = "id_loyaltymembersessionguid";
        private const string IdLicenceID = "id_licenceid";
        private const string IdDepartmentID = "id_departmentid";
        private const string IdCompanyName = "id_companyname";

        private const string IdAccessToken = "id_accesstoken";
        private const string IdRefreshToken = "id_refreshtoken";
        private const string IdTokenExpiryDateTime = "id_tokenexpirydatetime";
        private const string IdToken = "id_token";

        private const string IdUseMocks = "use_mocks";

        private const string IdUseFakeLocation = "use_fake_location";

        private const string IdLatitude = "latitude";
        private const string IdLongitude = "longitude";
        private const string IdAllowGpsLocation = "allow_gps_location";

        private const string IdIsWatcherListeningOnSleep = "id_iswatcherlisteningonsleep";
        private const string IdIsDarkTheme = "id_isdarktheme";

        private const string IdAzureNotificationToken = "id_AzureNotificationToken";
        private const string IdAzureNotificationTags = "id_AzureNotificationTags";

        private const string IdReceiveNotification = "id_ReceiveNotification";
        private const string IdReceivePushNotification = "id_ReceivePushNotification";
        private const string IdNotificationTypeID = "id_NotificationTypeID";

        private const string IdChangePINRequired = "id_ChangePINRequired";
        private const string IdPin = "id_Pin";

        private const string IdSelectedThemeName = "id_SelectedThemeName";

        private const string IdOutletID = "id_OutletID";
        private const string IdOutletDescription = "id_OutletDescription";
        private const string IdOutletImageUrl = "id_OutletImageUrl";

        #endregion

        #region Fields

        /// <summary>
        /// Readonly defaults for the token and GPS getters. A getter returns one of these only
        /// while its key is absent, or after writing null has removed the key.
        /// </summary>
        private readonly string AccessTokenDefault = string.Empty;
        private readonly string IdTokenDefault = string.Empty;

        private readonly bool AllowGpsLocationDefault = false;

        #endregion
               
        #region Authentication/User Settings

        /// <inheritdoc />
        public bool IsLoggedIn
        {
            // A getter returns the stored value when the key exists and holds non-null, otherwise
            // the default passed here. With false as the default, a fresh install reads as logged
            // out.
            get => GetValueOrDefault(IdIsLoggedIn, false);
            // The Task from AddOrUpdateValue is discarded here. The dictionary entry is still
            // updated before that method's first await, so the very next read sees the new value
            // even though the save to storage finishes later.
            set => AddOrUpdateValue(IdIsLoggedIn, value);
        }
      
        /// <inheritdoc />
        public bool IsGuestUser
        {
            get => GetValueOrDefault(IdIsGuestUser, false);
            set => AddOrUpdateValue(IdIsGuestUser, value);
        }

        /// <inheritdoc />
        public string Identifier
        {
            get => GetValueOrDefault(IdIdentifier, string.Empty);
            set => AddOrUpdateValue(IdIdentifier, value);
        }

        /// <inheritdoc />
        public string Password
        {
            // SetGuestUser writes a hash here and Logout resets it to empty. SetLoyaltyMember and
            // Login leave it as it is.
            get => GetValueOrDefault(IdPassword, string.Empty);
            set => AddOrUpdateValue(IdPassword, value);
        }

        /// <inheritdoc />
        public string TenantGUID
        {
            get => GetValueOrDefault(IdTenantGUID, string.Empty);
            set => AddOrUpdateValue(IdTenantGUID, value);
        }

        /// <inheritdoc />
        public string DomainName
        {
            get => GetValueOrDefault(IdDomainName, string.Empty);
            set => AddOrUpdateValue(IdDomainName, value);
        }

        /// <inheritdoc />
        public string ServerName
        {
            get => GetValueOrDefault(IdServerName, string.Empty);
            set => AddOrUpdateValue(IdServerName, value);
        }

        /// <inheritdoc />
        public string DatabaseName
        {
            get => GetValueOrDefault(IdDatabaseName, string.Empty);
            set => AddOrUpdateValue(IdDatabaseName, value);
        }

        /// <inheritdoc />
        public string ServerUserName
        {
            get => GetValueOrDefault(IdServerUserName, string.Empty);
            set => AddOrUpdateValue(IdServerUserName, value);
        }

        /// <inheritdoc />
        public string ServerPassword
        {
            get => GetValueOrDefault(IdServerPassword, string.Empty);
            set => AddOrUpdateValue(IdServerPassword, value);
        }             

        /// <inheritdoc />
        [Obsolete("NotificationHubName is retrieved on backend based on TenantGUID", true)]
        public string NotificationHubName
        {
            // Still reads and writes its old key, but the Obsolete attribute with error set to
            // true turns any use of this property into a compile error.
            get => GetValueOrDefault(IdGlobalNotificationChannel, string.Empty);
            set => AddOrUpdateValue(IdGlobalNotificationChannel, value);
        }        
        
        /// <inheritdoc />
        [Obsolete("AzureNotificationHub_ListenConnectionString is retrieved on backend based on TenantGUID", true)]
        public string AzureNotificationHub_ListenConnectionString
        {
            get => GetValueOrDefault(IdAzureNotificationHub_ListenConnectionString, string.Empty);
            set => AddOrUpdateValue(IdAzureNotificationHub_ListenConnectionString, value);
        }
        
        /// <inheritdoc />
        [Obsolete("AzureNotificationHub_FullConnectionString is retrieved on backend based on TenantGUID", true)]
        public string AzureNotificationHub_FullConnectionString
        {
            get => GetValueOrDefault(IdAzureNotificationHub_FullConnectionString, string.Empty);
            set => AddOrUpdateValue(IdAzureNotificationHub_FullConnectionString, value);
        }                

        /// <inheritdoc />
        public string UrlTermsAndConditions
        {
            get => GetValueOrDefault(IdUrlTermsAndConditions, string.Empty);
            set => AddOrUpdateValue(IdUrlTermsAndConditions, value);
        }

        /// <inheritdoc />
        public string UrlPrivacyPolicy
        {
            get => GetValueOrDefault(IdUrlPrivacyPolicy, string.Empty);
            set => AddOrUpdateValue(IdUrlPrivacyPolicy, value);
        }
              
        /// <inheritdoc />
        public bool IsModuleLoyalty
        {
            // Unlike the other flags, this one reads true until a value is stored, so the loyalty
            // module counts as enabled by default.
            get => GetValueOrDefault(IdIsModuleLoyalty, true);
            set => AddOrUpdateValue(IdIsModuleLoyalty, value);
        }

        /// <inheritdoc />
        public bool IsModuleBcard
        {
            get => GetValueOrDefault(IdIsModuleBcard, false);
            set => AddOrUpdateValue(IdIsModuleBcard, value);
        }

        #endregion

        #region User Settings

        /// <inheritdoc />
        public string FacebookId
        {
            get => GetValueOrDefault(IdFacebookId, string.Empty);
            set => AddOrUpdateValue(IdFacebookId, value);
        }

        /// <inheritdoc />
        public string GoogleId
        {
            get => GetValueOrDefault(IdGoogleId, string.Empty);
            set => AddOrUpdateValue(IdGoogleId, value);
        }

        /// <inheritdoc />
        public string AppleId
        {
            get => GetValueOrDefault(IdAppleId, string.Empty);
            set => AddOrUpdateValue(IdAppleId, value);
        }

        /// <inheritdoc />
        public string FirstName
        {
            get => GetValueOrDefault(IdFirstName, string.Empty);
            set => AddOrUpdateValue(IdFirstName, value);
        }

        /// <inheritdoc />
        public string LastName
        {
            get => GetValueOrDefault(IdLastName, string.Empty);
            set => AddOrUpdateValue(IdLastName, value);
        }

        /// <inheritdoc />
        public string FullName
        {
            get => GetValueOrDefault(IdFullName, string.Empty);
            set => AddOrUpdateValue(IdFullName, value);
        }

        /// <inheritdoc />
        public string Nickname
        {
            get => GetValueOrDefault(IdNickname, string.Empty);
            set => AddOrUpdateValue(IdNickname, value);
        }

        /// <inheritdoc />
        public string ImageURL
        {
            get => GetValueOrDefault(IdImageURL, "");
            set => AddOrUpdateValue(IdImageURL, value);
        }

        /// <inheritdoc />
        public string Email
        {
            get => GetValueOrDefault(IdEmail, string.Empty);
            set => AddOrUpdateValue(IdEmail, value);
        }

        /// <inheritdoc />
        public string Mobile
        {
            get => GetValueOrDefault(IdMobile, string.Empty);
            set => AddOrUpdateValue(IdMobile, value);
        }

        /// <inheritdoc />
        public int LoyaltyMemberID
        {
            // SetLoyaltyMember writes 0 for a null member and Logout writes 0 on sign-out, so 0 is
            // the "no member" value.
            get => GetValueOrDefault(IdUserID, 0);
            set => AddOrUpdateValue(IdUserID, value);
        }
        
        /// <inheritdoc />
        public string ApiConnectionString
        {
            // Writing null removes the key, after which this getter returns the built-in default
            // address again instead of null. For example, ApiConnectionString = null followed by a
            // read gives the default.
            get => GetValueOrDefault(IdApiConnectionString, "https://loyalty-api.example/");
            set => AddOrUpdateValue(IdApiConnectionString, value);
        }

        /// <inheritdoc />
        public string WebBackOfficeConnectionString
        {
            // The default comes from Definitions. A stored value overrides it until null is
            // written, which brings the default back.
            get => GetValueOrDefault(IdWebBackOfficeConnectionString, Definitions.UrlBackOfficeWeb);
            set => AddOrUpdateValue(IdWebBackOfficeConnectionString, value);
        }

        /// <inheritdoc />
        public string DocumentIntelligenceEndpoint
        {
            get => GetValueOrDefault(IdDocumentIntelligenceEndpoint, Definitions.DocumentIntelligenceEndpoint);
            set => AddOrUpdateValue(IdDocumentIntelligenceEndpoint, value);
        }

        /// <inheritdoc />
        public string DocumentIntelligenceKey
        {
            // Like the endpoint above, the default comes from Definitions and is used whenever no
            // key is stored.
            get => GetValueOrDefault(IdDocumentIntelligenceKey, Definitions.DocumentIntelligenceKey);
            set => AddOrUpdateValue(IdDocumentIntelligenceKey, value);
        }

        /// <inheritdoc />
        public string VisionEndpoint
        {
            get => GetValueOrDefault(IdVisionEndpoint, "https://vision-endpoint.example/");
            set => AddOrUpdateValue(IdVisionEndpoint, value);
        }

        /// <inheritdoc />
        public string VisionKey
        {
            get => GetValueOrDefault(IdVisionKey, "<azure-vision-key>");
            set => AddOrUpdateValue(IdVisionKey, value);
        }

        /// <inheritdoc />
        public string LoyaltyMemberGUID
        {
            // SetLoyaltyMember stores the GUID's default string form here.
            // ClearAzureNotificationTags parses it back with Guid.TryParse to add the member's own
            // notification tag.
            get => GetValueOrDefault(IdUserGUID, string.Empty);
            set => AddOrUpdateValue(IdUserGUID, value);
        }

        /// <inheritdoc />
        public string LoyaltyMemberSessionGUID
        {
            // Login stores the session GUID here in upper case. Logout resets it to an empty
            // string.
            get => GetValueOrDefault(IdLoyaltyMemberSessionGUID, string.Empty);
            set => AddOrUpdateValue(IdLoyaltyMemberSessionGUID, value);
        }

        /// <inheritdoc />
        public int LicenceID
        {
            get => GetValueOrDefault(IdLicenceID, 0);
            set => AddOrUpdateValue(IdLicenceID, value);
        }

        /// <inheritdoc />
        public int DepartmentID
        {
            get => GetValueOrDefault(IdDepartmentID, 0);
            set => AddOrUpdateValue(IdDepartmentID, value);
        }

        /// <inheritdoc />
        public string CompanyName
        {
            get => GetValueOrDefault(IdCompanyName, string.Empty);
            set => AddOrUpdateValue(IdCompanyName, value);
        }

        #endregion

        #region Auth

        /// <inheritdoc />
        public string AccessToken
        {
            // AccessTokenDefault is empty, so a token that was never stored and one that Logout
            // cleared both read as "".
            get => GetValueOrDefault(IdAccessToken, AccessTokenDefault);
            set => AddOrUpdateValue(IdAccessToken, value);
        }

        /// <inheritdoc />
        public string RefreshToken
        {
            get => GetValueOrDefault(IdRefreshToken, string.Empty);
            set => AddOrUpdateValue(IdRefreshToken, value);
        }

        /// <inheritdoc />
        public DateTime? TokenExpiryDateTime
        {
            // A DateTime? value is stored boxed as a plain DateTime, and the (DateTime?) cast in
            // GetValueOrDefaultInternal unboxes it back. Assigning null removes the key, so the
            // getter then returns null.
            get => GetValueOrDefault(IdTokenExpiryDateTime, default(DateTime?));
            set => AddOrUpdateValue(IdTokenExpiryDateTime, value);
        }

        /// <inheritdoc />
        public string AuthIdToken
        {
            get => GetValueOrDefault(IdToken, IdTokenDefault);
            set => AddOrUpdateValue(IdToken, value);
        }

        #endregion

        #region GPS Location

        /// <inheritdoc />
        public double? Latitude
        {
            // Null means no coordinate is stored. Writing null removes the key rather than storing
            // a null entry.
            get => GetValueOrDefault(IdLatitude, default(double?));
            set => AddOrUpdateValue(IdLatitude, value);
        }

        /// <inheritdoc />
        public double? Longitude
        {
            get => GetValueOrDefault(IdLongitude, default(double?));
            set => AddOrUpdateValue(IdLongitude, value);
        }
        
        /// <inheritdoc />
        public bool AllowGpsLocation
        {
            // Reads false until the user's choice has been stored.
            get => GetValueOrDefault(IdAllowGpsLocation, AllowGpsLocationDefault);
            set => AddOrUpdateValue(IdAllowGpsLocation, value);
        }
                
        /// <inheritdoc />
        public bool IsWatcherListeningOnSleep
        {
            get => GetValueOrDefault(IdIsWatcherListeningOnSleep, false);
            set => AddOrUpdateValue(IdIsWatcherListeningOnSleep, value);
        }

        #endregion        

        #region Theme

        public string AzureNotificationToken
        {
            // Default is an empty string, the same as the other string settings.
            get => GetValueOrDefault(IdAzureNotificationToken, "");
            set => AddOrUpdateValue(IdAzureNotificationToken, value);
        }       

        /// <summary>
        /// Holds a JSON array of GUIDs as one string. AddAzureNotificationTags,
        /// ClearAzureNotificationTags and GetAzureNotificationTags parse the whole array and write
        /// it back.
        /// </summary>
        public string AzureNotificationTags
        {
            get => GetValueOrDefault(IdAzureNotificationTags, "");
            set => AddOrUpdateValue(IdAzureNotificationTags, value);
        }                

        public bool ReceiveNotification
        {
            // SetLoyaltyMember copies this from the member and SetGuestUser sets it to false.
            get => GetValueOrDefault(IdReceiveNotification, false);
            set => AddOrUpdateValue(IdReceiveNotification, value);
        }

        public bool ReceivePushNotification
        {
            get => GetValueOrDefault(IdReceivePushNotification, false);
            set => AddOrUpdateValue(IdReceivePushNotification, value);
        }

        public int NotificationTypeID
        {
            get => GetValueOrDefault(IdNotificationTypeID, 0);
            set => AddOrUpdateValue(IdNotificationTypeID, value);
        }

        public bool ChangePINRequired
        {
            get => GetValueOrDefault(IdChangePINRequired, false);
            set => AddOrUpdateValue(IdChangePINRequired, value);
        }

        /// <summary>
        /// SetLoyaltyMember copies the member's PIN as given, while SetGuestUser stores a hash of
        /// the guest PIN.
        /// </summary>
        public string PIN
        {
            get => GetValueOrDefault(IdPin, string.Empty);
            set => AddOrUpdateValue(IdPin, value);
        }

        /// <summary>
        /// ThemeService reads this at startup and writes it on every theme change. An empty string
        /// means no stored choice, and in that case LoadCurrentTheme applies the first theme in its
        /// list.
        /// </summary>
        public string SelectedThemeName
        {
            get => GetValueOrDefault(IdSelectedThemeName, "");
            set => AddOrUpdateValue(IdSelectedThemeName, value);
        }

        public int OutletID
        {
            // 0 means no outlet is stored; the description and image URL below default to empty
            // strings.
            get => GetValueOrDefault(IdOutletID, 0);
            set => AddOrUpdateValue(IdOutletID, value);
        }
        public string Outlet_Description
        {
            get => GetValueOrDefault(IdOutletDescription, "");
            set => AddOrUpdateValue(IdOutletDescription, value);
        }
        public string Outlet_ImageUrl
        {
            get => GetValueOrDefault(IdOutletImageUrl, "");
            set => AddOrUpdateValue(IdOutletImageUrl, value);
        }
        #endregion

        #region Implementation

        /// <inheritdoc />
        public Task AddOrUpdateValue(string key, double? value) => AddOrUpdateValueInternal(key, value);

        /// <inheritdoc />
        public Task AddOrUpdateValue(string key, int value) => AddOrUpdateValueInternal(key, value);

        /// <inheritdoc />
        public Task AddOrUpdateValue(string key, bool value) => AddOrUpdateValueInternal(key, value);

        /// <inheritdoc />
        public Task AddOrUpdateValue(string key, string value) => AddOrUpdateValueInternal(key, value);

        /// <inheritdoc />
        public Task AddOrUpdateValue(string key, DateTime? value) => AddOrUpdateValueInternal(key, value);

        /// <inheritdoc />
        public double? GetValueOrDefault(string key, double? defaultValue) => GetValueOrDefaultInternal(key, defaultValue);

        /// <inheritdoc />
        public int GetValueOrDefault(string key, int defaultValue) => GetValueOrDefaultInternal(key, defaultValue);

        /// <inheritdoc />
        public bool GetValueOrDefault(string key, bool defaultValue) => GetValueOrDefaultInternal(key, defaultValue);

        /// <inheritdoc />
        public string GetValueOrDefault(string key, string defaultValue) => GetValueOrDefaultInternal(key, defaultValue);

        /// <inheritdoc />
        public DateTime? GetValueOrDefault(string key, DateTime? defaultValue) =>
            GetValueOrDefaultInternal(key, defaultValue);

        /// <inheritdoc />
        public void SetLoyaltyMember(LoyaltyMember loyaltyMember)
        {
            // Each assignment below stores one key. For a null member every field gets an empty
            // string, 0 or false, so SetLoyaltyMember(null) wipes the stored profile.
            try
            {
                // Set before the database choice below, which reads IsGuestUser again through
                // App.SettingsService.
                IsGuestUser = false;
                Identifier = (loyaltyMember?.Identifier).EmptyIfNull();
                LoyaltyMemberID = loyaltyMember?.LoyaltyMemberID ?? 0;
                // GUID.ToString() gives the hyphenated form that ClearAzureNotificationTags later
                // parses with Guid.TryParse. A null member stores an empty string, which that
                // parse skips.
                LoyaltyMemberGUID = loyaltyMember != null ? loyaltyMember.GUID.ToString() : string.Empty;
                FirstName = (loyaltyMember?.FirstName).EmptyIfNull();
                LastName = (loyaltyMember?.LastName).EmptyIfNull();
                Nickname = (loyaltyMember?.Nickname).EmptyIfNull();
                FullName = (loyaltyMember?.FullName).EmptyIfNull();
                ImageURL = (loyaltyMember?.ImageURL).EmptyIfNull();
                Email = (loyaltyMember?.Email).EmptyIfNull();
                Mobile = (loyaltyMember?.Mobile).EmptyIfNull();
                ReceiveNotification = loyaltyMember?.ReceiveNotification ?? false; 
                ReceivePushNotification = loyaltyMember?.ReceivePushNotification ?? false;
                NotificationTypeID = loyaltyMember?.NotificationTypeID ?? 0;
                ChangePINRequired = loyaltyMember?.ChangePINRequired ?? false;
                // Stored exactly as the member supplies it. Only SetGuestUser hashes the PIN
                // before storing it.
                PIN = (loyaltyMember?.PIN).EmptyIfNull();

                // A non-null member gets a new MainDatabase instance whenever App.SettingsService
                // reports a non-guest user. A null member, as passed by Logout, sets
                // App.LocalDatabase to null.
                if (loyaltyMember != null  && !App.SettingsService.IsGuestUser)
                {                    
                    App.LocalDatabase = new MainDatabase();
                }
                else
                {
                    App.LocalDatabase = null;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown. Any assignments made before the failure
                // stay stored, so callers such as Login and Logout can be left with a partly
                // updated profile.
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <inheritdoc />
        public void SetGuestUser()
        {
            try
            {
                // The guest identity comes from Definitions and the profile fields are blanked, as
                // for a null member. IsLoggedIn, the session GUID and App.LocalDatabase are not
                // touched here.
                IsGuestUser = true;
                Identifier = Definitions.GuestIdentifier;
                LoyaltyMemberID = Definitions.GuestLoyaltyMemberID;
                LoyaltyMemberGUID = Definitions.GuestLoyaltyMemberGUID;
                FirstName = "";
                LastName = "";
                Nickname = "";
                FullName = "";
                ImageURL = "";
                Email = "";
                Mobile = "";
                ReceiveNotification = false;
                ReceivePushNotification = false;
                NotificationTypeID = 0;
                ChangePINRequired = false;
                // PIN and Password both receive the same hash, built from the guest PIN with
                // Definitions.PasswordKey; the hash is computed separately for each line.
                PIN = JalteTo.Mobile.Core.Helpers.Encryption.GenerateHash(Definitions.GuestLoyaltyMemberPIN, Definitions.PasswordKey);
                Password = JalteTo.Mobile.Core.Helpers.Encryption.GenerateHash(Definitions.GuestLoyaltyMemberPIN, Definitions.PasswordKey);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <inheritdoc />
        public void Login(LoyaltyMemberSession userSession)
        {
            try
            {
                // LoyaltyMemberSessionGUID is nullable, so .Value throws when it is empty. That
                // throw happens before any flag below changes, and the exception is logged and
                // rethrown.
                LoyaltyMemberSessionGUID = userSession.LoyaltyMemberSessionGUID.Value.ToString().ToUpper();
                IsLoggedIn = true;
                IsGuestUser = false;
                // Stores the profile and picks App.LocalDatabase. It must run before the tag
                // steps, because ClearAzureNotificationTags reads the LoyaltyMemberGUID written
                // here.
                SetLoyaltyMember(userSession.LoyaltyMember);
               
                // The list stays empty. After the clear, the stored tags hold only the member's
                // GUID, and the following AddAzureNotificationTags call adds nothing to it.
                List<Guid> azureNotificationTags = new List<Guid>();
             
                App.SettingsService.ClearAzureNotificationTags();
                App.SettingsService.AddAzureNotificationTags(azureNotificationTags.ToArray());
                // Registration is called only after the tag list has been rebuilt.
                AzureNotificationFunctions.RegisterAzureNotification();
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <inheritdoc />
        public void Logout()
        {
            try
            {
                // The guest check has to come first, because SetLoyaltyMember(null) below resets
                // IsGuestUser to false. Guests skip deregistration.
                if(!App.SettingsService.IsGuestUser)
                {
                    AzureNotificationFunctions.DeregisterAzureNotification();
                }

                // Some of these resets overlap with SetLoyaltyMember(null): Identifier, the member
                // ID and the member GUID are cleared twice. Password, the session GUID, IsLoggedIn
                // and AccessToken are cleared only here.
                LoyaltyMemberGUID   = string.Empty;
                LoyaltyMemberID     = 0;
                Identifier          = string.Empty;
                Password            = string.Empty;
                LoyaltyMemberSessionGUID    = string.Empty;
                IsLoggedIn          = false;
                AccessToken         = string.Empty;
                
                // This also clears the profile fields and notification flags and sets
                // App.LocalDatabase to null.
                SetLoyaltyMember(null);
                // Runs after all stored state has been cleared.
                ViewModelLocator.CleanupAllViewModels();
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
        
        /// <inheritdoc />
        public void AddAzureNotificationTags(params Guid[] guidTags)
        {
            try
            {
                // Parses the stored string as a list of GUIDs. If the stored text is not valid
                // JSON for that type, this throws, and the exception is logged and rethrown.
                List<Guid> itemsFromJson = JsonConvert.DeserializeObject<List<Guid>>(AzureNotificationTags);

                // A null result, for example from the stored JSON literal null, starts a new empty
                // list.
                if (itemsFromJson == null)
                    itemsFromJson = new List<Guid>();

                // Duplicates are filtered only against the stored list, not within the arguments.
                // For example, stored [A] with arguments (A, B, B) appends B twice, giving [A, B,
                // B]. With no arguments nothing is added, but the key is still rewritten.
                List<Guid> tagsToBeAdded = guidTags.Where(x => !itemsFromJson.Contains(x)).ToList();

                itemsFromJson.AddRange(tagsToBeAdded);

                string updatedListToJson = JsonConvert.SerializeObject(itemsFromJson);
                                
                // The whole list is written back as one JSON string through the property setter,
                // so the change is visible at once.
                AzureNotificationTags = updatedListToJson;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
        
        /// <inheritdoc />
        public void ClearAzureNotificationTags()
        {
            try
            {
                // Empties the stored tags, then adds back the member's GUID. If no member GUID is
                // stored, or it does not parse, the tag string stays empty.
                AzureNotificationTags = string.Empty;

                if (!string.IsNullOrEmpty(LoyaltyMemberGUID) && Guid.TryParse(LoyaltyMemberGUID, out Guid LoyaltyMemberGUIDAsGUID))
                {
                    AddAzureNotificationTags(LoyaltyMemberGUIDAsGUID);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
        
        /// <inheritdoc />
        public string[] GetAzureNotificationTags()
        {
            try
            {
                // Each GUID is returned in its default lower-case hyphenated string form. A null
                // deserialization result gives an empty array.
                return (JsonConvert.DeserializeObject<List<Guid>>(AzureNotificationTags) ?? new List<Guid>()).Select(x => x.ToString()).ToArray();
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Add or update a value.
        /// </summary>
        /// <typeparam name="T">Type of value to be stored.</typeparam>
        /// <param name="key">Key for value to be stored.</param>
        /// <param name="value">Value to be stored.</param>
        /// <returns>Task</returns>
        private async Task AddOrUpdateValueInternal<T>(string key, T value)
        {
            // Null removes the key instead of storing a null entry, which is how the nullable and
            // string setters clear a value. For int and bool this check is never true.
            if (value == null)
            {
                await Remove(key);
                return;
            }
            

            // The dictionary is updated before the first await, so reads in the same run see the
            // value at once even though callers do not await this method.
            Application.Current.Properties[key] = value;
            try
            {
                // A failed save is printed and swallowed. The value stays in memory for this run
                // but may be gone after a restart.
                await Application.Current.SavePropertiesAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine("Unable to save: " + key + " Message: " + e.Message);
            }
        }

        /// <summary>
        /// Gets value based on key. 
        /// </summary>
        /// <typeparam name="T">Type of value to get.</typeparam>
        /// <param name="key">Key for settings to get value for.</param>
        /// <param name="defaultValue">Default value that will be used if not value was saved with specified key.</param>
        /// <returns></returns>
        private T GetValueOrDefaultInternal<T>(string key, T defaultValue = default)
        {
            object value = null;

            // A missing key and a key holding null both fall through to the default.
            if (Application.Current.Properties.ContainsKey(key))
            {
                value = Application.Current.Properties[key];
            }
                
            // The stored object is cast straight to T, so a key must always be read with the type
            // it was written with. For example, reading a key that holds an int through the string
            // overload throws InvalidCastException.
            return value != null ? (T) value : defaultValue;
        }

        /// <summary>
        /// Removes value with key.
        /// </summary>
        /// <param name="key">Key of value to be removed.</param>
        /// <returns>Task</returns>
        private async Task Remove(string key)
        {
            try
            {
                // Only an entry that exists and is non-null is removed and saved. Removing an
                // absent key does nothing and triggers no save.
                if (Application.Current.Properties.TryGetValue(key, out object stored) && stored != null)
                {
                    Application.Current.Properties.Remove(key);
                    await Application.Current.SavePropertiesAsync();
                }
            }
            catch (Exception e)
            {
                // As in AddOrUpdateValueInternal, the failure is only printed, so the in-memory
                // removal can outlive a failed save.
                Console.WriteLine("Unable to remove: " + key + " Message: " + e.Message);
            }
        }

        #endregion
    }
}
