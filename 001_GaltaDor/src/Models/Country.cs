/*
 * Country record: an integer ID paired with its description, built on BaseModel.
 */
using JalteTo.Mobile.Core.Models.Base;

namespace GaltaDor.Models
{
    public class Country : BaseModel
    {
        public int CountryID { get; set; }
        public string Description { get; set; }
    }
}
