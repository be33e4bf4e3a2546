/*
 * Async store for any item type T. Add, update and delete report their outcome as a bool, and
 * items are fetched one at a time by string id or all together.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GaltaDor.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(String id);
        Task<T> GetItemAsync(String id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
