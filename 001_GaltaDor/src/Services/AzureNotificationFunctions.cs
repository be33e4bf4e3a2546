/*
 * Gives static entry points that resolve the device-installation service from the view-model
 * locator and register or deregister this device for push notifications, in awaitable and
 * fire-and-forget forms.
 */
using JalteTo.Mobile.Core.Exceptions;
using System.Threading.Tasks;
using GaltaDor.ViewModels;

namespace GaltaDor.Services
{
    public static class AzureNotificationFunctions
    {
        /// <summary>
        /// Logs and rethrows, so awaiting callers must handle failures; the installation returned
        /// by the service is discarded.
        /// </summary>
        public static async Task RegisterAzureNotificationAsync()
        {
            try
            {
                _ = await ViewModelLocator.Resolve<IAzureNotificationDeviceInstallationService>().RegisterDeviceAsync();
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Fire-and-forget form for callers that cannot await. As an async void method it must
        /// catch everything itself, so failures go to HandleException instead of being rethrown.
        /// </summary>
        public static async void RegisterAzureNotification()
        {
            try
            {
                await RegisterAzureNotificationAsync();
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        /// <summary>
        /// Unlike the registration counterpart, this method handles failures here and does not
        /// rethrow them to awaiting callers.
        /// </summary>
        public static async Task DeregisterAzureNotificationAsync()
        {
            try
            {
                await ViewModelLocator.Resolve<IAzureNotificationDeviceInstallationService>().DeregisterDeviceAsync();
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }

        public static async void DeregisterAzureNotification()
        {
            try
            {
                await DeregisterAzureNotificationAsync();
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
        }
    }
}
