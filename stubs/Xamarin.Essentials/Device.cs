// Stand-in for the NuGet package Xamarin.Essentials (the phone's build of it): Battery, DeviceDisplay and DeviceInfo
// of the phone stand-in, an Android phone without a real screen or battery (a virtual device).
using System;

namespace Xamarin.Essentials
{
    public enum EnergySaverStatus
    {
        Unknown = 0,
        On = 1,
        Off = 2
    }

    /// <summary>
    /// Fixed at Unknown here; on Android, Essentials asks the power manager and reports On or Off.
    /// </summary>
    public static class Battery
    {
        /// <summary>There is no battery to ask.</summary>
        public static EnergySaverStatus EnergySaverStatus => EnergySaverStatus.Unknown;
    }

    public enum DisplayOrientation
    {
        Unknown = 0,
        Portrait = 1,
        Landscape = 2
    }

    public enum DisplayRotation
    {
        Unknown = 0,
        Rotation0 = 1,
        Rotation90 = 2,
        Rotation180 = 3,
        Rotation270 = 4
    }

    public readonly struct DisplayInfo : IEquatable<DisplayInfo>
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation)
        {
            Width = width;
            Height = height;
            Density = density;
            Orientation = orientation;
            Rotation = rotation;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }

        public DisplayRotation Rotation { get; }

        public bool Equals(DisplayInfo other) =>
            Width == other.Width && Height == other.Height && Density == other.Density && Orientation == other.Orientation && Rotation == other.Rotation;

        public override bool Equals(object obj) => obj is DisplayInfo other && Equals(other);

        public override int GetHashCode() => (Width, Height, Density, Orientation, Rotation).GetHashCode();

        public static bool operator ==(DisplayInfo left, DisplayInfo right) => left.Equals(right);

        public static bool operator !=(DisplayInfo left, DisplayInfo right) => !left.Equals(right);

        public override string ToString() => $"Height: {Height}, Width: {Width}, Density: {Density}, Orientation: {Orientation}, Rotation: {Rotation}";
    }

    /// <summary>
    /// The same fixed value is returned on every read and never follows rotation; Essentials reads
    /// the real display and also raises MainDisplayInfoChanged, which this class lacks.
    /// </summary>
    public static class DeviceDisplay
    {
        /// <summary>A common phone screen in pixels: 1080 x 2340 at density 2.75, portrait.</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    /// <summary>
    /// Only Android, iOS and Unknown exist here; Essentials also defines UWP, Tizen and others, and
    /// a Create method for custom names.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _devicePlatform;

        private DevicePlatform(string devicePlatform)
        {
            _devicePlatform = devicePlatform;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other) => string.Equals(_devicePlatform, other._devicePlatform, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _devicePlatform == null ? 0 : _devicePlatform.GetHashCode();

        public override string ToString() => _devicePlatform ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>The phone stand-in plays an Android phone.</summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        /// <summary>A phone simulated on a computer is a virtual device.</summary>
        public static DeviceType DeviceType => DeviceType.Virtual;
    }
}
