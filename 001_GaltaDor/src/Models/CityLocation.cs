/*
 * A selectable city with its ID and display description.
 */
using JalteTo.Mobile.Core.Models.Base;

namespace GaltaDor.Models
{
    public class CityLocation : BaseModel
    {
        public int CityLocationID { get; set; }
        public string Description { get; set; }
    }
}
