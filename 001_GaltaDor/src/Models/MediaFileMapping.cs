/*
 * A media record extended with a mapping row ID, a mapping type, and the ID and GUID of the mapped
 * item.
 */
using System;
using JalteTo.Mobile.Core.Models;

namespace GaltaDor.Models
{
    public class MediaFileMapping : Media
    {

        public int MediaFileMappingID { get; set; }

        public int SystemMappingTypeID { get; set; }

        public int MappingValueID { get; set; }

        public Guid MappingValueGUID { get; set; }
    }
}
