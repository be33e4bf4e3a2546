// Stand-in for the NuGet package Xamarin.Forms.GoogleMaps: MapType, MapStyle, Polyline and the map's event arguments.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// Plain data holders for the map: MapStyle keeps its JSON text, and Polyline has only stroke
    /// width, color and positions, without the package's Clicked event and clickability.
    /// </summary>
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        Terrain,
        None
    }

    public sealed class MapStyle
    {
        private MapStyle(string jsonStyle)
        {
            JsonStyle = jsonStyle;
        }

        public string JsonStyle { get; }

        public static MapStyle FromJson(string jsonStyle) => new MapStyle(jsonStyle);
    }

    public sealed class Polyline : BindableObject
    {
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(Polyline), 1f);

        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(Polyline), Color.Blue);

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public IList<Position> Positions { get; } = new List<Position>();
    }

    public sealed class SelectedPinChangedEventArgs : EventArgs
    {
        public SelectedPinChangedEventArgs(Pin selectedPin)
        {
            SelectedPin = selectedPin;
        }

        public Pin SelectedPin { get; }
    }

    public sealed class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }
}
