/*
 * Wraps the map library's default factory and caches native descriptors by descriptor Id, so a
 * repeated Id reuses the first native result, while a null or empty Id is converted anew on every
 * call.
 */
using System.Collections.Concurrent;
using Android.Gms.Maps.Model;
using Xamarin.Forms.GoogleMaps.Android.Factories;

namespace BCard.Droid
{
    public sealed class CachingNativeBitmapDescriptorFactory : IBitmapDescriptorFactory
    {
        public BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor)
        {
            var defaultFactory = DefaultBitmapDescriptorFactory.Instance;

            if (!string.IsNullOrEmpty(descriptor.Id))
            {
                // Under concurrent calls for a new Id, GetOrAdd may run the factory more than
                // once, but only one result is stored and returned.
                return _cache.GetOrAdd(descriptor.Id, 
                    (_) => defaultFactory.ToNative(descriptor));
            }
            return defaultFactory.ToNative(descriptor);
        }

        private readonly ConcurrentDictionary<string, BitmapDescriptor> _cache = new ConcurrentDictionary<string, BitmapDescriptor>();
    }
}
