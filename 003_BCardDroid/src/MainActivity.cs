/*
 * Hosts the Forms app on Android. OnCreate registers the device-installation service, requests a
 * Firebase instance id when notifications are supported, sets up the scanner, image, dialog, map
 * and popup libraries, asks for missing permissions, creates the alert channel and then loads the
 * app. The Firebase success callback stores the token on the lazily resolved installation service.
 * Both the launch intent and later intents pass through ProcessNotificationActions, which turns an
 * integer "id" extra into a MobileNotification and hands it to the push action service.
 */
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Iid;
using FFImageLoading.Forms.Platform;
using Plugin.CurrentActivity;
using JalteTo.Mobile.Core.Exceptions;
using Plugin.Media;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup;
using Android.Gms.Tasks;
using FFImageLoading.Config;
using Java.Net;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.ViewModels;
using FFImageLoading;

namespace BCard.Droid
{
    [Activity(
        Theme = "@style/MainTheme",
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize | ConfigChanges.ScreenLayout | ConfigChanges.UiMode,
        LaunchMode = LaunchMode.SingleInstance)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity,
        IOnSuccessListener
    {
        const string TermsAndConditionsURL = "";
        const string PrivacyPolicyURL = "";

        const bool IsModuleLoyalty = false;
        const bool IsModuleBcard = true;
        const string TenantGUID = "00000000-0000-0000-0000-000000000000";

        IDeviceInstallationService _deviceInstallationService;
        /// <summary>
        /// Resolved from ServiceContainer on first access and then reused. The registration in
        /// OnCreate must therefore come before any read, including the one in OnSuccess.
        /// </summary>
        IDeviceInstallationService DeviceInstallationService
        {
            get
            {
                if (_deviceInstallationService == null)
                    _deviceInstallationService = ServiceContainer.Resolve<IDeviceInstallationService>();
                return _deviceInstallationService;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These layouts, used by the Forms activity for its tab bar and toolbar, are assigned
            // ahead of base.OnCreate.
            TabLayoutResource = BCard.Droid.Resource.Layout.Tabbar;
            ToolbarResource = BCard.Droid.Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            // A failure in registration or in the Firebase lookup goes to ExceptionHandler, and
            // the rest of startup still runs.
            try
            {
                ServiceContainer.Register<IDeviceInstallationService>(
                    () => new Services.DeviceInstallationService());

                if (DeviceInstallationService.NotificationsSupported)
                {
                    // This activity is the listener, so the instance id result arrives in
                    // OnSuccess.
                    FirebaseInstanceId.GetInstance(Firebase.FirebaseApp.Instance).GetInstanceId().AddOnSuccessListener(this);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            var httpClientHandler = new System.Net.Http.HttpClientHandler();
            httpClientHandler.ClientCertificateOptions = System.Net.Http.ClientCertificateOption.Manual;
            // The certificate is accepted only when policyErrors is None. Any chain or name
            // mismatch rejects the connection.
            httpClientHandler.ServerCertificateCustomValidationCallback =
                (httpRequestMessage, cert, certChain, policyErrors) =>
                {
                    return policyErrors == System.Net.Security.SslPolicyErrors.None;
                };

            var httpClient = new System.Net.Http.HttpClient(httpClientHandler);
            // Images loaded by FFImageLoading are downloaded through this client and its
            // certificate check.
            ImageService.Instance.Initialize(new Configuration { HttpClient = httpClient });

            Acr.UserDialogs.UserDialogs.Init(this);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // Marker icons that share an Id share one native bitmap through the caching factory.
            var glFormsConfig = new Xamarin.Forms.GoogleMaps.Android.PlatformConfig
            {
                BitmapDescriptorFactory = new CachingNativeBitmapDescriptorFactory()
            };
            Xamarin.FormsGoogleMaps.Init(this, savedInstanceState, glFormsConfig);

            Rg.Plugins.Popup.Popup.Init(this);

            var permissions = new List<string>();
            // If either location permission is missing, both are requested together.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation) !=
                Permission.Granted || ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation) !=
                Permission.Granted)
            {
                permissions.Add(Manifest.Permission.AccessFineLocation);
                permissions.Add(Manifest.Permission.AccessCoarseLocation);
            }

            // Permission for Android 13 & above
            if (ContextCompat.CheckSelfPermission(this.BaseContext, Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                permissions.Add(Manifest.Permission.PostNotifications);
            }

            // Everything missing goes out in one request with code 0. Results come back through
            // OnRequestPermissionsResult.
            if (permissions.Count > 0)
            {
                RequestPermissions(permissions.ToArray(), 0);
            }

            CreateNotificationChannel();

            // Removing the handler before adding it keeps this instance's handler from being
            // attached twice.
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
            // The app receives the module flags. Because IsModuleLoyalty is false, the logo
            // argument is "".
            LoadApplication(new GaltaDor.App("DefaultTheme", TenantGUID, IsModuleLoyalty ? "Loyalty.png" : "", "", IsModuleLoyalty, IsModuleBcard));

            // Handles a notification that launched the activity. With SingleInstance,
            // notifications that arrive while the activity is running come through OnNewIntent
            // instead.
            ProcessNotificationActions(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            ProcessNotificationActions(intent);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Xamarin.Essentials is passed the result first so its pending permission requests can
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);
        }

        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // Marking the exception handled stops the runtime from propagating it. It is still
            // reported through ExceptionHandler.
            e.Handled = true;
            ExceptionHandler.HandleException(e.Exception);
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            // The Java getToken method is invoked by reflection on the returned object, and its
            // string form becomes the device token.
            DeviceInstallationService.Token = result.Class.GetMethod("getToken").Invoke(result).ToString();
        }

        void ProcessNotificationActions(Intent intent)
        {
            try
            {
                // A missing extra gives null. TryParse then fails and the method returns without
                // action. For example, "42" yields ID 42, while "abc" does nothing.
                string id = intent.GetStringExtra("id");




                // See if the id is an int value
                int mobileNotificationID = 0;
                bool parsed = int.TryParse(id, out mobileNotificationID);
                if (!parsed)
                {
                    return;
                }

                // Only the ID is filled in. The action service works from that alone.
                var mobileNotification = new MobileNotification()
                {
                    MobileNotificationID = mobileNotificationID,
                };
                var notificationAction = ViewModelLocator.Resolve<IPushNotificationActionService>();
                notificationAction.TriggerAction(mobileNotification);
            }
            catch (System.Exception ex)
            {
            }
        }

        void CreateNotificationChannel()
        {
            try
            {
                NotificationManager manager = (NotificationManager)GetSystemService(NotificationService);

                // Notification channels exist only from Android O (API 26). On older versions
                // nothing is created here.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // Notifications posted with this channel id use these settings. Creating a
                    // channel whose id already exists leaves the user-adjusted importance and
                    // behaviour unchanged.
                    NotificationChannel channel = new NotificationChannel("zentador-alerts", "Alerts", NotificationImportance.High);
                    channel.Description = "Default alerts";
                    channel.EnableVibration(true);
                    channel.LockscreenVisibility = NotificationVisibility.Public;
                    channel.EnableLights(true);
                    channel.SetShowBadge(true);
                    channel.SetBypassDnd(true);

                    manager.CreateNotificationChannel(channel);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
