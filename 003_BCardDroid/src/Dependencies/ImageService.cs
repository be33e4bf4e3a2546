/*
 * Shrinks encoded image bytes to a given width and height and returns them as JPEG. The work is
 * done in two decodes so the full-size bitmap is never loaded. The first decode reads only the
 * dimensions. CalculateInSampleSize then picks a power-of-two subsampling factor. The second
 * decode produces the reduced bitmap, which is scaled and compressed.
 */
using System.IO;
using Android.Graphics;
using GaltaDor.Services;

[assembly: Xamarin.Forms.Dependency(typeof(BCard.Droid.Dependencies.ImageService))]

namespace BCard.Droid.Dependencies
{
    public class ImageService : IImageService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            var options = new BitmapFactory.Options()
            {
                InJustDecodeBounds = true,

            };
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            // Float sizes are truncated to int here and in the scaling call.
            options.InSampleSize = CalculateInSampleSize(options, (int)width, (int)height);
            options.InJustDecodeBounds = false;

            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            // Scales to exactly width by height without keeping the aspect ratio. A 4000×3000
            // source decoded at 8 as 500×375 becomes 200×200.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);

            using MemoryStream ms = new MemoryStream();
            // Quality 100 is the highest JPEG setting. Both bitmaps are recycled only after their
            // pixels are in the stream.
            resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
            originalImage.Recycle();
            resizedImage.Recycle();
            return ms.ToArray();         
        }

        /// <summary>
        /// Result is a power of two, at least 1. For 4000×3000 into 200×200: halves 2000×1500, then
        /// 1000×750 at 2, 500×375 at 4, 250×187 at 8, so 8.
        /// </summary>
        public int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                var halfHeight = height / 2;
                var halfWidth = width / 2;
                // Each doubling is taken only while both halved sides are still above their
                // targets. An image already within both bounds skips the loop and returns 1.
                while ((halfHeight / inSampleSize) > reqHeight
                        && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }
    }
}
