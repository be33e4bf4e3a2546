// Stand-in for Plugin.Media's CrossMedia (package Xam.Plugin.Media). Only obsolete code that nothing calls
// uses it; this machine has no camera or gallery, so every capture or pick gives no file.
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    internal class MediaImplementation : IMedia
    {
        /// <summary>
        /// All four are fixed at false, as on a device with neither a camera nor a photo picker;
        /// the plugin asks the platform.
        /// </summary>
        public bool IsCameraAvailable => false;
        public bool IsTakePhotoSupported => false;
        public bool IsTakeVideoSupported => false;
        public bool IsPickPhotoSupported => false;

        /// <summary>
        /// Each capture or pick finishes at once with null, which the plugin gives only when the
        /// user cancels; no camera screen or gallery opens here.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult<MediaFile>(null);
        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Task.FromResult<MediaFile>(null);
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult<MediaFile>(null);
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
        public bool? AllowCropping { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool RotateImage { get; set; } = true;
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public long DesiredSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
    }

    public class MediaFile : IDisposable
    {
        private readonly Func<Stream> _streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            _streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream() => _streamGetter();

        /// <summary>
        /// Dispose does nothing here, so GetStream still works afterwards; the plugin's MediaFile
        /// throws ObjectDisposedException from GetStream once it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
