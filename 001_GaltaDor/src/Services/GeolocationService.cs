/*
 * Reads the device's current location through Xamarin.Essentials with default accuracy and a
 * timeout of GeolocationRequestTimeout seconds, returning null after handling any exception.
 */
using System;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Exceptions;
using Xamarin.Essentials;

namespace GaltaDor.Services
{
    public class GeolocationService : IGeolocationService
    {
        /// <summary>
        /// Timeout in seconds.
        /// </summary>
        public const int GeolocationRequestTimeout = 10;

        public async Task<Location> GetCurrentGeolocation()
        {
            try
            {
                return await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(GeolocationRequestTimeout)));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return null;
        }
    }
}
