// Stand-in for the NuGet package Xamarin.Forms.GoogleMaps: Pin, PinType, BitmapDescriptor and BitmapDescriptorFactory.
namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin : BindableObject
    {
        #region Bindable properties

        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), default(PinType));

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(BitmapDescriptor), typeof(Pin), default(BitmapDescriptor));

        #endregion

        #region Properties

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public BitmapDescriptor Icon
        {
            get => (BitmapDescriptor)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public object Tag { get; set; }

        #endregion

        public override string ToString() => $"{Label} ({Position})";
    }

    public enum BitmapDescriptorType
    {
        Default,
        Bundle
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(BitmapDescriptorType type, string id, string bundleName)
        {
            Type = type;
            Id = id;
            BundleName = bundleName;
        }

        public BitmapDescriptorType Type { get; }

        public string Id { get; }

        /// <summary>The image name in the app bundle (drawable on Android).</summary>
        public string BundleName { get; }

        public override string ToString() => BundleName ?? Id;
    }

    /// <summary>
    /// This stub offers only FromBundle. The package also makes descriptors through DefaultMarker,
    /// FromStream, FromPath and FromView.
    /// </summary>
    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) =>
            new BitmapDescriptor(BitmapDescriptorType.Bundle, bundleName, bundleName);
    }
}
