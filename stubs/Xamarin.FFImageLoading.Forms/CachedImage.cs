// Stands in for FFImageLoading.Forms.CachedImage of the package Xamarin.FFImageLoading.Forms:
// an image view with Source (SourceProperty) and Aspect. Here it is a plain Xamarin.Forms Image,
// which loads and (for URIs) caches its ImageSource itself.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
