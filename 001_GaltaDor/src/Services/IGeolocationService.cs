/*
 * Returns the device's current position as a Xamarin.Essentials Location.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GaltaDor.Services
{
    public interface IGeolocationService
    {
        Task<Location> GetCurrentGeolocation();
    }
}
