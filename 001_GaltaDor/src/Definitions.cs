/*
 * Holds the app-wide settings that other code reads by name: the application number, base and page
 * addresses, access credentials, guest identities, map defaults, a push notification channel name
 * and a QR code type enum. Every member is a compile-time constant except the map focus position,
 * which is a static field. Callers read these directly, and no method here changes them.
 */
using Xamarin.Forms.GoogleMaps;

namespace GaltaDor
{
    public static class Definitions
    {
        /// <summary>
        /// Because this is const, its value is copied into each compiled caller, so changing it
        /// means rebuilding every assembly that reads it.
        /// </summary>
        public const int SystemApplicationID = 5;
        public const string UrlApiDefault = "https://consumer-api.example/";

        public const string UrlBackOfficeWeb = "https://backoffice.example/";
        public const string DocumentIntelligenceEndpoint = "https://formrecognizer.example/";
        public const string DocumentIntelligenceKey = "YOUR_DOCUMENT_INTELLIGENCE_KEY";
		public const string GenericProfilePictureURL = "";
        public const string AppCenterAndroidKey = "";
        public const string AppCenterIosKey = "";
        /// <summary>
        /// These three are bare file names with no host, so they do not work as complete addresses
        /// on their own.
        /// </summary>
        public const string UrlTermsAndConditions = "termsandconditions.html";
        public const string UrlPrivacyPolicy = "privacypolicy.html";
        public const string UrlFAQ = "faq.html";
        public const string UrlAppStore = "";
        public const string UrlGooglePlayStore = "";
        public const string LoremIpsum = "Lorem Ipsum is simply dummy text of the printing and typesetting industry. Lorem Ipsum has been the industry's standard dummy text ever since the 1500s, when an unknown printer took a galley of type and scrambled it to make a type specimen book. It has survived not only five centuries, but also the leap into electronic typesetting, remaining essentially unchanged. It was popularised in the 1960s with the release of Letraset sheets containing Lorem Ipsum passages, and more recently with desktop publishing software like Aldus PageMaker including versions of Lorem Ipsum.";
		public const string PasswordKey = "YOUR_PASSWORD_KEY";

        public const string iOSRedirectURL = "";
        public const string iOSClientID = "";
        public const string AndroidClientID = "";


        /// <summary>
        /// Each build carries the same guest values, so they name one shared identity rather than a
        /// device or person.
        /// </summary>
        public const int GuestUserID = 0;
        public const string GuestUserGUID = "";
        public const string GuestUserPassword = "";
        public const string GuestIdentifier = "9BB1A20D-4539-40C3-9AE7-7E13A531AEBD";

        public const int GuestLoyaltyMemberID = 0;
        public const string GuestLoyaltyMemberGUID = "45338CED-7997-4F83-BE24-D7B346CA0355";
        public const string GuestLoyaltyMemberPIN = "YOUR_GUEST_LOYALTY_MEMBER_PIN";

        /// <summary>
        /// User name paired with TokenPassword below.
        /// </summary>
        public const string TokenUserName = "ApiMobileConsumer";
        public const string TokenPassword = "YOUR_TOKEN_PASSWORD";
        public const string LoyaltyMemberQrCodeEncryptionKey = "YOUR_QR_CODE_ENCRYPTION_KEY";

        //Google Maps
        public const string GoogleMapsApiKey = "YOUR_GOOGLE_MAPS_API_KEY";
        /// <summary>
        /// In Google Maps zoom levels, larger numbers show a smaller area, and 20 is close to
        /// building-level detail.
        /// </summary>
        public const double MapZoomLevelPinFocus = 20;
        /// <summary>
        /// Position takes latitude first, then longitude. A struct instance cannot be const, so
        /// this is a static field, and since it is not readonly any code can replace it.
        /// </summary>
        public static Position DefaultMapFocusLocation = new Position(-20.257512, 57.578492); //Mauritius

        public static class PushNotificationChannels
        {
            /// <summary>
            /// Identifier of the single notification channel grouped under this class.
            /// </summary>
            public const string Alerts = "zentador-alerts";
        }

        /// <summary>
        /// The explicit numbers keep each member's stored integer fixed even if the members are
        /// reordered.
        /// </summary>
        public enum VcardQrCodeType : int
        {
            ContactCard = 0,
            PublicUrl = 1,
        }
    }
}
