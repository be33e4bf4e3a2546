/*
 * Supplies the Android details that a push-notification registration needs: the device's Android
 * ID as installation ID, "fcm" as platform and the stored FCM token as push channel.
 * GetDeviceInstallation checks Google Play services and the token before building anything. Both
 * lookups log their errors and rethrow them.
 */
using System;
using Android.App;
using Android.Gms.Common;
using GaltaDor.Models;
using GaltaDor.Services;
using JalteTo.Mobile.Core.Exceptions;
using Android.Provider;

namespace BCard.Droid.Services
{
    public class DeviceInstallationService : IDeviceInstallationService
    {
        #region Properties
        /// <summary>
        /// The FCM registration token, set by MainActivity.OnSuccess and by OnNewToken
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Evaluated on every read, so it reflects the current state of Google Play services rather
        /// than a cached answer.
        /// </summary>
        public bool NotificationsSupported
            => GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context) == ConnectionResult.Success;
        #endregion

        #region Methods
        public string GetDeviceId()
        {
            try
            {
                // Reads the Android ID through the application context's content resolver.
                return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Null when Google Play services are missing or no token has arrived yet; the caller skips the registration then
        /// </summary>
        public DeviceInstallation GetDeviceInstallation(params string[] tags)
        {
            try
            {
                if (!NotificationsSupported || string.IsNullOrWhiteSpace(Token))
                {
                    return null;
                }

                var installation = new DeviceInstallation
                {
                    InstallationId = GetDeviceId(),
                    Platform = "fcm",
                    PushChannel = Token
                };

                // Each tag passed is appended; a call with no tags adds none.
                installation.Tags.AddRange(tags);

                return installation;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
        #endregion
    }
}
