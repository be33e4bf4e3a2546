// Stand-in for the NuGet package Xamarin.Forms.GoogleMaps: Xamarin.Forms.GoogleMaps.Position.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position : IEquatable<Position>
    {
        #region Constructors

        public Position(double latitude, double longitude)
        {
            // As in the package: latitude clamped to [-90, 90], longitude to [-180, 180].
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        #endregion

        #region Properties

        public double Latitude { get; }

        public double Longitude { get; }

        #endregion

        #region Methods

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        public override string ToString() => $"{Latitude}, {Longitude}";

        #endregion
    }
}
