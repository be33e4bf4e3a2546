/*
 * Keeps this device's push-notification installation on the server in step with the user's
 * notification setting. Registration tags the installation with the tenant and member identifiers,
 * gets it from the platform installation service, and posts it to the UpdateInstallation route.
 * Deregistration posts only the device id to DeleteInstallation and stores the returned push
 * channel and tags in settings. RefreshRegistrationAsync chooses between the two, and each method
 * logs a failure and then rethrows it.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;
using GaltaDor.ViewModels;

namespace GaltaDor.Services
{
    public class AzureNotificationDeviceInstallationService : BaseDataService<DeviceInstallation>, IAzureNotificationDeviceInstallationService
    {
        public AzureNotificationDeviceInstallationService(IRequestProvider requestProvider) : base(requestProvider, "api/AzureNotification", false, false)
        {
        }

        /// <summary>
        /// Returns the server's reply, or null without any request when the platform service yields
        /// no installation.
        /// </summary>
        public async Task<DeviceInstallation> RegisterDeviceAsync()
        {
            try
            {
                // Tags go tenant first, then member; nothing here checks either value for null or
                // empty.
                var deviceTags = new List<string> { App.SettingsService.TenantGUID, App.SettingsService.LoyaltyMemberGUID };
                var installation = ServiceContainer.Resolve<IDeviceInstallationService>().GetDeviceInstallation(deviceTags.ToArray());

                //check to see if there is an existing installation
                if (installation != null)
                {
                    // The URI joins the API connection string, the service's base path (empty
                    // string when null) and the action name.
                    var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase ?? "", "UpdateInstallation");
                    return await _requestProvider.PostAsync<DeviceInstallation>(uri, installation);
                }

                return null;
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Only the installation id is sent, so the server must find the installation to delete
        /// from the device id alone.
        /// </summary>
        public async Task DeregisterDeviceAsync()
        {
            try
            {
                var installationId = ServiceContainer.Resolve<IDeviceInstallationService>().GetDeviceId();
                var installation = new DeviceInstallation { InstallationId = installationId };
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase ?? "", "DeleteInstallation");
                var deviceInstallation = await _requestProvider.PostAsync<DeviceInstallation>(uri, installation);

                // A null reply leaves the stored token and tags as they were; otherwise the tags
                // are kept as a serialized JSON string.
                if (deviceInstallation != null)
                {
                    App.SettingsService.AzureNotificationToken = deviceInstallation.PushChannel;
                    App.SettingsService.AzureNotificationTags = JsonConvert.SerializeObject(deviceInstallation.Tags);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }

        public async Task RefreshRegistrationAsync()
        {
            try
            {
                var deviceInstallationService = ServiceContainer.Resolve<IDeviceInstallationService>();

                // Skips the server call when the platform has no token yet or the stored token
                // already matches. For example, stored "abc" and current "abc" returns here.
                if (string.IsNullOrWhiteSpace(deviceInstallationService.Token) || App.SettingsService.AzureNotificationToken == deviceInstallationService.Token)
                {
                    return;
                }

                // The user's notification preference picks register or deregister.
                if (App.SettingsService.ReceiveNotification)
                {
                    await RegisterDeviceAsync();
                }
                else
                {
                    await DeregisterDeviceAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.LogException(exception);
                throw exception;
            }
        }
    }
}
