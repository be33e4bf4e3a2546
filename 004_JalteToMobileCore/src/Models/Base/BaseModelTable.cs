/*
 * Adds audit and sync fields to BaseModel for table rows. It records who created, modified or
 * deleted a row, with both an online and an offline timestamp for each. IsSynced and SyncedAt are
 * stored locally but left out of JSON.
 */
using System;
using JalteTo.Mobile.Core.Exceptions;
using Newtonsoft.Json;

namespace JalteTo.Mobile.Core.Models.Base
{
    public class BaseModelTable : BaseModel
    {

        public bool IsActive { get; set; }

        public int CreatedBy { get; set; }

        public DateTimeOffset CreatedDate { get; set; }

        public DateTimeOffset CreatedDateOffline { get; set; }

        public int ModifiedBy { get; set; }

        public DateTimeOffset? ModifiedDate { get; set; }

        public DateTimeOffset? ModifiedDateOffline { get; set; }

        public bool IsDeleted { get; set; }

        public int DeletedBy { get; set; }

        public DateTimeOffset? DeletedDate { get; set; }

        public DateTimeOffset? DeletedDateOffline { get; set; }

        [JsonIgnore]
        public bool IsSynced { get; set; }

        [JsonIgnore]
        public DateTimeOffset? SyncedAt { get; set; }


        /// <summary>
        /// A new row starts active and not deleted. Its two creation stamps come from separate
        /// reads of the local clock, so they can differ slightly.
        /// </summary>
        public BaseModelTable(int createdBy)
        {
            try
            {
                IsActive = true;
                CreatedBy = createdBy;
                CreatedDate = DateTimeOffset.Now;
                CreatedDateOffline = DateTimeOffset.Now;
                IsDeleted = false;
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so the caller still sees the failure.
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

    }
}
