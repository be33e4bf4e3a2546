/*
 * General request filter: search text, a type code, a skip count for paging, an optional GUID and
 * a date range.
 */
using System;

namespace GaltaDor.Models
{
    public class RequestParameter
    {
        public String SearchText { get; set; }
        public byte? Type { get; set; }
        public int Skip { get; set; }
        public Guid? GUID { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
}
