/*
 * Exposes a settable token, a notification support flag and the device id, and builds a
 * DeviceInstallation from the given tags.
 */
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface IDeviceInstallationService
    {
        string Token { get; set; }

        bool NotificationsSupported { get; }

        string GetDeviceId();

        DeviceInstallation GetDeviceInstallation(params string[] tags);
    }
}
