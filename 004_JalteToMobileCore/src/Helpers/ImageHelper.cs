using JalteTo.Mobile.Core.Exceptions;
using SkiaSharp;
using System;

namespace JalteTo.Mobile.Core.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// Resize and Compress the supplied image to the specified size and quality; maintains original aspect ratio
        /// </summary>
        /// <param name="imageData">Image data as an array of bytes</param>
        /// <param name="maxWidthOrHeight">The max width or height supplied image will be resized to. Image aspect ratio will be maintained</param>
        /// <param name="quality">The image quality used to compress the supplied image</param>
        /// <param name="fileExtension">The file extension of the image being uploaded i.e jpg, png</param>
        /// <returns>The resized and compressed image</returns>
        public static byte[] ResizeAndCompressImage(byte[] imageData, int maxWidthOrHeight, int quality, string fileExtension)
        {
            byte[] resizedImage = ResizeImage(imageData, maxWidthOrHeight, fileExtension);

            if (resizedImage != null)
            {
                return CompressImage(resizedImage, quality, fileExtension);
            }

            return null;
        }

        /// <summary>
        /// Resize supplied image to the specified size; maintains original aspect ratio
        /// </summary>
        /// <param name="imageData">Image data as an array of bytes</param>
        /// <param name="maxWidthOrHeight">The max width or height supplied image will be resized to. Image aspect ratio will be maintained</param>
        /// <param name="fileExtension">The file extension of the image being uploaded i.e jpg, png</param>
        /// <returns>The resized image</returns>
        public static byte[] ResizeImage(byte[] imageData, int maxWidthOrHeight, string fileExtension)
        {
            try
            {
                SKEncodedImageFormat format;

                if (fileExtension.ToLower() == "png")
                {
                    format = SKEncodedImageFormat.Png;
                }
                else
                {
                    format = SKEncodedImageFormat.Jpeg;
                }

                using (SKBitmap sourceBitmap = SKBitmap.Decode(imageData))
                {
                    int originalWidth = sourceBitmap.Width;
                    int originalHeight = sourceBitmap.Height;

                    if (Math.Max(originalWidth, originalHeight) <= maxWidthOrHeight)
                    {
                        return imageData;
                    }

                    float ratio = (float)originalWidth / (float)originalHeight;

                    int calculatedWidth, calculatedHeight;

                    if (originalWidth > originalHeight)
                    {
                        calculatedWidth = maxWidthOrHeight;
                        calculatedHeight = (int)(calculatedWidth / ratio);
                    }
                    else
                    {
                        calculatedHeight = maxWidthOrHeight;
                        calculatedWidth = (int)(calculatedHeight * ratio);
                    }

                    using (SKBitmap scaledBitmap = sourceBitmap.Resize(new SKImageInfo(calculatedWidth, calculatedHeight), SKFilterQuality.High))
                    {
                        if (scaledBitmap != null)
                        {
                            using (SKImage scaledImage = SKImage.FromBitmap(scaledBitmap))
                            {
                                using (SKData scaledData = scaledImage.Encode(format, 100))
                                {
                                    return scaledData.ToArray();
                                }
                            }
                        }
                        else
                        {
                            return imageData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Compress supplied image
        /// </summary>
        /// <param name="imageData">Image data as an array of bytes</param>
        /// <param name="quality">The image quality used to compress the supplied image</param>
        /// <param name="fileExtension">The file extension of the image being uploaded i.e jpg, png</param>
        /// <returns>The compressed image</returns>
        public static byte[] CompressImage(byte[] imageData, int quality, string fileExtension)
        {
            try
            {
                SKEncodedImageFormat format;

                if (fileExtension.ToLower() == "png")
                {
                    format = SKEncodedImageFormat.Png;
                }
                else
                {
                    format = SKEncodedImageFormat.Jpeg;
                }

                using (SKBitmap sourceBitmap = SKBitmap.Decode(imageData))
                {
                    using (SKImage image = SKImage.FromBitmap(sourceBitmap))
                    {
                        using (SKData data = image.Encode(format, quality))
                        {
                            return data.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return null;
            }
        }
    }
}
