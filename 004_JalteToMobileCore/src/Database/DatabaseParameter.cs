/*
 * Holds the stored schema version and the time of the last sync.
 */
using JalteTo.Mobile.Core.Models.Base;
using System;

namespace JalteTo.Mobile.Core.Database
{
    public class DatabaseParameter : BaseModel
    {
        public int CurrentSchemaVersion { get; set; }
        public DateTime? LastSyncAt { get; set; }
    }
}
