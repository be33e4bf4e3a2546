// Stand-in for the NuGet package Xamarin.Forms.GoogleMaps: CameraPosition, CameraUpdate and CameraUpdateFactory.
namespace Xamarin.Forms.GoogleMaps
{
    public sealed class CameraPosition
    {
        #region Constructors

        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        #endregion

        #region Properties

        public Position Target { get; }

        public double Zoom { get; }

        #endregion

        public override string ToString() => $"{Target} zoom {Zoom}";
    }

    public sealed class CameraUpdate
    {
        #region Constructors

        internal CameraUpdate(Position position, double? zoom, CameraPosition cameraPosition)
        {
            Position = position;
            Zoom = zoom;
            CameraPosition = cameraPosition;
        }

        #endregion

        #region Properties

        public Position Position { get; }

        public double? Zoom { get; }

        public CameraPosition CameraPosition { get; }

        #endregion

        #region Methods

        /// <summary>The camera position this update leads to from <paramref name="current"/>.</summary>
        internal CameraPosition ApplyTo(CameraPosition current)
        {
            if (CameraPosition != null)
                return CameraPosition;
            return new CameraPosition(Position, Zoom ?? current?.Zoom ?? 0d);
        }

        #endregion
    }

    /// <summary>
    /// This stub offers only position, position-with-zoom and full camera updates. The package also
    /// has NewBounds, which fits the camera to a bounding box.
    /// </summary>
    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPosition(Position position) => new CameraUpdate(position, null, null);

        public static CameraUpdate NewPositionZoom(Position position, double zoomLevel) => new CameraUpdate(position, zoomLevel, null);

        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition.Target, cameraPosition.Zoom, cameraPosition);
    }
}
