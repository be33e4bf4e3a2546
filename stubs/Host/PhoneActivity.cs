// The phone stand-in (stubs/Host): does on this machine what MainActivity and Android do for the app.
// This file: MainActivity's work (003_BCardDroid/src/MainActivity.cs) for this phone: the device installation
// service with its push token, the platform dependency services, the unhandled-exception hook, the app
// created with MainActivity's arguments and pointed at the servers stand-in, and a tapped notification.

#region using

using System;
using System.Linq;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.ViewModels;
using JalteTo.Mobile.Core.Base;
using JalteTo.Mobile.Core.Database;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using Xamarin.Forms;

#endregion

namespace GaltaDor.Host
{
    public sealed partial class PhoneHost
    {
        #region Constant Fields

        private const string TenantGUID = "00000000-0000-0000-0000-000000000000";

        #endregion

        #region Fields

        private static bool _earlierPhoneRan;

        #endregion

        #region Properties

        private IDeviceInstallationService _deviceInstallationService;

        private IDeviceInstallationService DeviceInstallationService
        {
            get
            {
                if (_deviceInstallationService == null)
                    _deviceInstallationService = ServiceContainer.Resolve<IDeviceInstallationService>();
                return _deviceInstallationService;
            }
        }

        #endregion

        #region MainActivity

        /// <summary>MainActivity.OnCreate, run on the main thread after Forms.Init.</summary>
        private void OnCreate()
        {
            try
            {
                ServiceContainer.Register<IDeviceInstallationService>(
                    () => new PhoneDeviceInstallationService());

                if (DeviceInstallationService.NotificationsSupported)
                {
                    // Firebase's instance id answers with the device's push token (OnSuccess).
                    DeviceInstallationService.Token = PhoneDeviceInstallationService.GetPushToken();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            // The platform dependency services the shared code asks DependencyService for.
            DependencyService.Register<ILocalizeCulture, PhoneLocalizeCulture>();
            DependencyService.Register<IPhoneContactService, PhoneContactService>();
            DependencyService.Register<IDatabasePathService, PhoneDatabasePathService>();
            DependencyService.Register<IImageService, PhoneImageService>();

            // The permissions MainActivity requests are granted on this phone (the Essentials stand-in answers Granted).

            // LoadApplication(new GaltaDor.App("DefaultTheme", TenantGUID, IsModuleLoyalty ? "Loyalty.png" : "", "", false, true)),
            // with the module chosen on the command line.
            // A new process has no view models yet: where an earlier phone ran in this process (the tests), its view
            // models (singletons, and those that navigation registered as singletons) go.
            if (_earlierPhoneRan)
            {
                foreach (var viewModelType in typeof(ViewModelLocator).Assembly.GetTypes().Where(t => typeof(ViewModelBase).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    ViewModelLocator.Cleanup(viewModelType, false);
                }
                ViewModelLocator.CleanupAllViewModels();
            }
            _earlierPhoneRan = true;
            bool isModuleLoyalty = Options.Loyalty;
            bool isModuleBcard = !Options.Loyalty;
            var app = new GaltaDor.App("DefaultTheme", TenantGUID, isModuleLoyalty ? "Loyalty.png" : "", "", isModuleLoyalty, isModuleBcard);

            // The servers of this machine (stubs/Api) in place of the backend and the Azure recognition services.
            App.SettingsService.ApiConnectionString = Options.Api;
            App.SettingsService.DocumentIntelligenceEndpoint = Options.Api;
            App.SettingsService.VisionEndpoint = Options.Api;

            Application.SetCurrentApplication(app);

            // Android's platform shows a new main page alone (Platform.SetPage): the modal pages over the old one go.
            app.PropertyChanged += (sender, e) =>
            {
                for (int i = e.PropertyName == nameof(Application.MainPage) ? app.MainPage?.Navigation.ModalStack.Count ?? 0 : 0; i > 0; i--)
                {
                    _ = app.MainPage.Navigation.PopModalAsync(false);
                }
            };
        }

        /// <summary>AndroidEnvironment.UnhandledExceptionRaiser: the error is handled, not fatal.</summary>
        private void OnUnhandledException(Exception exception)
        {
            ExceptionHandler.HandleException(exception);
        }

        /// <summary>MainActivity.ProcessNotificationActions: the user tapped the push notification with this id.</summary>
        private void OnNotification(string id)
        {
            try
            {
                // See if the id is an int value
                int mobileNotificationID = 0;
                bool parsed = int.TryParse(id, out mobileNotificationID);
                if (!parsed)
                {
                    Say("(a notification id is a number)");
                    return;
                }

                var mobileNotification = new MobileNotification()
                {
                    MobileNotificationID = mobileNotificationID,
                };
                var notificationAction = ViewModelLocator.Resolve<IPushNotificationActionService>();
                notificationAction.TriggerAction(mobileNotification);
            }
            catch (Exception ex)
            {
                Say("(the notification failed: " + ex.Message + ")");
            }
        }

        #endregion
    }
}
