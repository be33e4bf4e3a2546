/*
 * Describes an outlet with category, contact and image details and an optional map position built
 * from its coordinates.
 */
using JalteTo.Mobile.Core.Models.Base;
using System.Text.Json.Serialization;
using Xamarin.Forms.GoogleMaps;

namespace GaltaDor.Models
{
    public class Outlet : BaseModel
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string Address { get; set; }
        public int? OutletCategoryID { get; set; }
        public string OutletCategoryDescription { get; set; }
        public string Bio { get; set; }
        public string WebsiteUrl { get; set; }
        public string IconURL { get; set; }
        public string MapPinImage { get; set; }

        /// <summary>
        /// Built only when both coordinates are present, so a latitude of 12.1 with a null
        /// longitude gives null; JsonInclude is the System.Text.Json attribute.
        /// </summary>
        [JsonInclude]
        public Position? Position
        {
            get
            {
                if (Latitude != null)
                    if (Longitude != null)
                        return new Position(Latitude.Value, Longitude.Value);
                return null;
            }
        }
    }
}
