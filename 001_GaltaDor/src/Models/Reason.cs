/*
 * A reason choice with its ID, its text and the system reason type it belongs to.
 */
using JalteTo.Mobile.Core.Models.Base;

namespace GaltaDor.Models
{
    public class Reason : BaseModel
    {
        public int ReasonID { get; set; }
        public string Description { get; set; }
        public int SystemReasonTypeID { get; set; }
    }
}
