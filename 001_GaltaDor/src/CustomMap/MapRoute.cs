/*
 * Plain data holders for map drawing: a route step with a distance and instruction text, a
 * polyline wrapper, and a pin type that adds nothing to the Google Maps Pin. The wrapper builds a
 * black, width-10 Polyline, and nothing here copies LineCoordinates into that Polyline's
 * positions.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

using JalteTo.Mobile.Core.Exceptions;

namespace GaltaDor.CustomMap
{
    public class CustomRouteStep
    {
        public double Distance { get; set; }
        public string Instructions { get; set; }
    }

    public class CustomMapPolyline
    {
        /// <summary>
        /// Lat Long coordinates that make up the path
        /// </summary>
        public List<Position> LineCoordinates { get; set; }
        public Guid? Key { get; set; }
        public Polyline Polyline { get; set; }

        public CustomMapPolyline()
        {
            LineCoordinates = new List<Position>();
            Polyline = new Polyline
            {
                StrokeColor = Color.Black,
                StrokeWidth = 10
            };
        }
    }

    public class CustomMapPin : Pin
    {
    }
}
