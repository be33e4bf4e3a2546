namespace JalteTo.Mobile.Core.Models
{
    /// <summary>
    /// A month of the year for pickers; ID runs 1 to 12.
    /// </summary>
    public class Month
    {
        public int ID { get; set; }

        public string Description { get; set; }
    }
}
