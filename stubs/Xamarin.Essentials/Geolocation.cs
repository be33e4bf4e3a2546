// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): Geolocation returns the phone's fix,
// Phone.Location (null when it has none).
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            Timeout = timeout;
            DesiredAccuracy = accuracy;
        }

        public TimeSpan Timeout { get; set; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(Location point)
        {
            Latitude = point.Latitude;
            Longitude = point.Longitude;
            Altitude = point.Altitude;
            Timestamp = point.Timestamp;
        }

        public DateTimeOffset Timestamp { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}, Altitude: {2}", Latitude, Longitude, Altitude?.ToString(CultureInfo.InvariantCulture) ?? "null");
    }

    public static class Geolocation
    {
        /// <summary>
        /// This stub ignores the request's accuracy and timeout and makes no permission check. It
        /// copies Phone.Location with a fresh timestamp. Essentials, unlike this stub, waits up to
        /// Timeout and throws PermissionException without location permission.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            Location fix = Phone.Location;
            return Task.FromResult(fix == null ? null : new Location(fix) { Timestamp = DateTimeOffset.UtcNow });
        }
    }
}
