/*
 * Describes a device registration for push notifications, serialized with lower-case JSON names.
 * The settings-backed properties are obsolete as errors, so any code touching them fails to
 * compile, and they are left out of JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GaltaDor.Models
{
    public class DeviceInstallation
    {
        [JsonProperty("installationId")]
        public string InstallationId { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("pushChannel")]
        public string PushChannel { get; set; }

        [JsonIgnore]
        [Obsolete("NotificationHubName is retrieved on backend based on TenantGUID", true)]
        public string NotificationHubName => App.SettingsService.NotificationHubName;

        [JsonIgnore]
        [Obsolete("AzureNotificationHub_ListenConnectionString is retrieved on backend based on TenantGUID", true)]
        public string AzureNotificationHub_ListenConnectionString => App.SettingsService.AzureNotificationHub_ListenConnectionString;

        [JsonIgnore]
        [Obsolete("AzureNotificationHub_FullConnectionString is retrieved on backend based on TenantGUID", true)]
        public string AzureNotificationHub_FullConnectionString => App.SettingsService.AzureNotificationHub_FullConnectionString;

        /// <summary>
        /// Starts as an empty list, so tags can be added without a null check.
        /// </summary>
        [JsonProperty("tags")]
        public List<string> Tags { get; set; } = new List<string>();
    }
}
