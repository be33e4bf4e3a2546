/*
 * Captures or picks an image, reads it into a byte array, optionally resizes and then compresses
 * it, and wraps the bytes in a Media with a fresh GUID file name and the local time. The older
 * methods use the CrossMedia plugin and are marked obsolete as errors, while the _V2 methods use
 * Xamarin.Essentials MediaPicker and keep the file's own extension. Capture and pick methods
 * report exceptions through ExceptionHandler.HandleException and return null. GenerateThumbnail
 * logs the exception and rethrows it. No state is shared between calls.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GaltaDor
{
    public static class MediaFunctions
    {
        /// <summary>
        /// Passing true makes any call to this method a compile error, so no compiled caller can
        /// reach it.
        /// </summary>
        [Obsolete("Use PickPhotoAsync_V2 instead", true)]
        public static async Task<Media> TakePhotoAsync(CameraDevice defaultCamera = CameraDevice.Rear, bool allowCropping = false)
        {
            try
            {
                // Both checks must pass, so on devices without a camera the user is never asked
                // for permission.
                if (CrossMedia.Current.IsCameraAvailable == false || CrossMedia.Current.IsTakePhotoSupported == false)
                {
                    return null;
                }

                // Any status other than Granted, such as Denied, returns null just as a cancel
                // does.
                if ((await Functions.CheckAndRequestCameraPermission()) != PermissionStatus.Granted)
                {
                    return null;
                }

                // The extension is fixed to jpg here. The GUID name keeps saved files from
                // overwriting one another.
                string fileExtension = "jpg";
                string fileName = Guid.NewGuid().ToString() + "." + fileExtension;

                // MaxWidthHeight scales the photo so that neither side exceeds 1000 pixels; for
                // example, 4000x3000 becomes 1000x750.
                MediaFile mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Zentador Pictures",
                    Name = fileName,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1000,
                    AllowCropping = allowCropping,
                    DefaultCamera = defaultCamera,
                    RotateImage = false
                });

                // The plugin returns null when the user cancels the camera.
                if (mediaFile == null)
                {
                    return null;
                }

                //Convert To byte Array
                Stream mediaStream = mediaFile.GetStream();
                if (mediaStream == null)
                {
                    return null;
                }

                byte[] imageData = Functions.ConvertToByteArray(mediaStream);

                Media media = new Media(0, imageData, DateTime.Now, null, null, fileName, fileExtension, SystemMediaType.Image);

                // The bytes were already copied into imageData, so the file can be released before
                // the Media is returned.
                mediaFile.Dispose();

                return media;
            }
            catch (Exception ex)
            {
                // Turning the exception into null means callers cannot tell a failure from a
                // cancel.
                ExceptionHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Resizing runs before compression, so the quality setting applies to the already scaled
        /// image. Each step runs only when its argument is given.
        /// </summary>
        public static async Task<Media> TakePhotoAsync_V2(int loyaltyMemberID, int? maxWidthOrHeight = null, int? quality = null)
        {
            try
            {
                FileResult photo = await MediaPicker.CapturePhotoAsync();
                if (photo == null)
                {
                    return null;
                }

                // Takes the text after the last dot, so "photo.jpeg" gives "jpeg". With no dot,
                // LastIndexOf returns -1 and the whole path is used.
                string extension = photo.FullPath.Substring(photo.FullPath.LastIndexOf(".") + 1);
                string fileName = Guid.NewGuid().ToString() + "." + extension;

                // Reads the whole file into memory from the path that MediaPicker returned.
                byte[] imageData = Functions.ConvertToByteArray(new FileStream(photo.FullPath, FileMode.Open));

                if (maxWidthOrHeight != null)
                {
                    imageData = ImageHelper.ResizeImage(imageData, maxWidthOrHeight.Value, extension);
                }

                if (quality != null)
                {
                    imageData = ImageHelper.CompressImage(imageData, quality.Value, extension);
                }

                // Records the given member id in the Media, where the obsolete methods pass 0.
                return new Media(loyaltyMemberID, imageData, DateTime.Now, null, null, fileName, extension, SystemMediaType.Image);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return null;
            }
        }

        [Obsolete("Use PickPhotoAsync_V2 instead", true)]
        public static async Task<Media> PickPhotoAsync()
        {
            try
            {
                if (CrossMedia.Current.IsPickPhotoSupported == false)
                {
                    return null;
                }

                // Picking needs storage read permission rather than camera permission.
                if ((await Functions.CheckAndRequestStorageReadPermission()) != PermissionStatus.Granted)
                {
                    return null;
                }

                string fileExtension = "jpg";
                string fileName = Guid.NewGuid().ToString() + "." + fileExtension;

                // Unlike the camera options, no directory or name is passed here, so fileName is
                // used only in the Media.
                MediaFile mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1000
                });

                if (mediaFile == null)
                {
                    return null;
                }

                //Convert To byte Array
                Stream mediaStream = mediaFile.GetStream();
                if (mediaStream == null)
                {
                    return null;
                }

                byte[] imageData = Functions.ConvertToByteArray(mediaStream);

                Media media = new Media(0, imageData, DateTime.Now, null, null, fileName, fileExtension, SystemMediaType.Image);

                mediaFile.Dispose();

                return media;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Follows the same steps as TakePhotoAsync_V2, except the image comes from the device
        /// gallery instead of the camera.
        /// </summary>
        public static async Task<Media> PickPhotoAsync_V2(int loyaltyMemberID, int? maxWidthOrHeight = null, int? quality = null)
        {
            try
            {
                FileResult photo = await MediaPicker.PickPhotoAsync();
                if (photo == null)
                {
                    return null;
                }

                string extension = photo.FullPath.Substring(photo.FullPath.LastIndexOf(".") + 1);
                string fileName = Guid.NewGuid().ToString() + "." + extension;

                byte[] imageData = Functions.ConvertToByteArray(new FileStream(photo.FullPath, FileMode.Open));

                if (maxWidthOrHeight != null)
                {
                    imageData = ImageHelper.ResizeImage(imageData, maxWidthOrHeight.Value, extension);
                }

                if (quality != null)
                {
                    imageData = ImageHelper.CompressImage(imageData, quality.Value, extension);
                }

                return new Media(loyaltyMemberID, imageData, DateTime.Now, null, null, fileName, extension, SystemMediaType.Image);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a smaller copy by resizing with a limit of 200 and then compressing at quality
        /// 50, using the caller's extension for both steps and for the new file name.
        /// </summary>
        public static Media GenerateThumbnail(int loyaltyMemberID, byte[] originalImageData, string fileExtension)
        {
            try
            {
                //Resize image
                int maxImageSize = 200;

                byte[] imageData = ImageHelper.ResizeImage(originalImageData, maxImageSize, fileExtension);
                // A null from either helper stops the work and returns null instead of a Media.
                if (imageData == null)
                {
                    return null;
                }

                //Compress Image
                byte[] thumbnailData = ImageHelper.CompressImage(imageData, 50, fileExtension);
                if (thumbnailData == null)
                {
                    return null;
                }

                string fileName = Guid.NewGuid().ToString() + "." + fileExtension;

                return new Media(loyaltyMemberID, thumbnailData, DateTime.Now, null, null, fileName, fileExtension, SystemMediaType.Image);
            }
            catch (Exception ex)
            {
                // Unlike the capture and pick methods, this logs the exception and rethrows it, so
                // callers must catch it themselves.
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
