/*
 * Subclasses the FFImageLoading cached image without adding any behavior.
 */
using FFImageLoading.Forms;

namespace JalteTo.Mobile.Controls
{
    public class CustomImage:CachedImage
    {
        public CustomImage()
        {

        }
    }
}
