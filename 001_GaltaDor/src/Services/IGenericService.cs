/*
 * Type-generic live reads: one item by int id, all items optionally narrowed by module name, a
 * paged and sorted list, or a search by criteria with optional module and inactive records. The
 * list methods need T to have a parameterless constructor. Paging, field and sort arguments are
 * all optional.
 */
using static GaltaDor.Enumerations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GaltaDor.Services
{
    public interface IGenericService
    {
        Task<T> GetItemLiveAsync<T>(int id);

        Task<List<T>> GetItemsLiveAsync<T>() where T : new();

        Task<List<T>> GetItemsLiveAsync<T>(string module) where T : new();

        Task<List<T>> GetItemsLiveAsync_WithParams<T>(
            int? per_page = null,
            int? page = null,
            string fields = "",
            string sort_by = "",
            ApiSortOrder? sort_order = null
            ) where T : new();

        Task<List<T>> GetItemsLiveAsync_Search<T>(
            string criteria,
            int? per_page = null,
            int? page = null,
            string fields = "",
            string sort_by = "",
            ApiSortOrder? sort_order = null,
            string moduleName = "",
            bool includeInactive = false
            ) where T : new();

        /// <summary>
        /// The obsolete flag is set to error, so any call fails to compile; dedicated services take
        /// its place.
        /// </summary>
        [Obsolete("This method is deprecated, please use dedicated service/controller instead.", true)]
        void SetTokenRequired(bool required);
    }
}
