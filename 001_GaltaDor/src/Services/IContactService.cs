using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;
using System.Linq.Expressions;
using System.Threading;

namespace GaltaDor.Services
{
    public interface IContactService
    {
        Task<List<Contact>> GetItemsAsync(bool forceRefresh = false, Expression<Func<Contact, bool>> whereClauses = null);

        /// <summary>
        /// Insert or update local item. Do not check for existing.
        /// </summary>
        Task InsertOrReplaceItemLocalAsync(Contact item, bool autoSync = false);

        /// <summary>
        /// Insert or update an item. Do not check for existing.
        /// </summary>
        /// <returns>Contact object saved/updated.</returns>
        Task<Contact> InsertOrUpdateItemLiveAsync(Contact item);

        Task<List<Contact>> SearchLiveAsync(string searchText, int? per_page = null, int? page = null);

        Task<List<Contact>> SearchLocalAsync(string searchText);

        Task<bool> DeleteContactsLocalAsync(List<Contact> contactsToDelete);

        Task<List<Contact>> UploadAllPendingAsync(CancellationToken? cancellationToken = null);

        Task<List<Contact>> DownloadItemsAsync(bool clearExisting = true, CancellationToken? cancellationToken = null);
    }
}
