/*
 * Registers, deregisters and refreshes this device's notification installation; registering
 * returns the resulting DeviceInstallation.
 */
using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface IAzureNotificationDeviceInstallationService
    {
        Task<DeviceInstallation> RegisterDeviceAsync();

        Task DeregisterDeviceAsync();

        Task RefreshRegistrationAsync();
    }
}
