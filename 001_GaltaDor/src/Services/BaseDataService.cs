/*
 * Keeps a local table of T in App.LocalDatabase in step with a REST resource at ApiUrlBase under
 * App.SettingsService.ApiConnectionString. Reads are answered from the local table; live calls go
 * through the request provider, or return MockItems when UseMockData is set. Downloading rebuilds
 * the table from server rows stamped as synced, while keeping local rows that were never uploaded.
 * Local saves mark rows unsynced; uploading posts them in one batch and stamps the ones the server
 * echoes back. Errors are logged and rethrown, except cancellation, which is rethrown unlogged,
 * and the async void wrappers, which pass errors to HandleException.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models.Base;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaDor.Services
{
    public partial class BaseDataService<T> where T : new()
    {
        /// <summary>
        /// Performs every HTTP call in this class; the local database is reached through
        /// App.LocalDatabase instead.
        /// </summary>
        public readonly IRequestProvider _requestProvider;
        /// <summary>
        /// Relative resource path joined after App.SettingsService.ApiConnectionString; a null
        /// value is passed as an empty segment.
        /// </summary>
        public readonly string ApiUrlBase;
        /// <summary>
        /// When true, successful live posts write sync stamps back into the local table through
        /// UpdateLocalItemsAfterSync.
        /// </summary>
        public readonly bool IsLocalData;
        /// <summary>
        /// The initializer is always overwritten by the constructor, whose parameter defaults to
        /// false.
        /// </summary>
        public bool UseMockData = true;
        /// <summary>
        /// List returned by mock-mode list reads; single-item mock reads take its first element.
        /// </summary>
        public List<T> MockItems;

        public BaseDataService(IRequestProvider requestProvider, string apiUrlBase, bool isLocalData = false, bool useMockData = false)
        {
            _requestProvider = requestProvider;
            ApiUrlBase = apiUrlBase;
            IsLocalData = isLocalData;
            UseMockData = useMockData;
        }

        #region ****** INHERITED IMPLEMENTATIONS ******

        /// <summary>
        /// Results always come from the local table; forceRefresh only adds a download first, and
        /// only when Functions.IsInternetAvailable reports a connection, so offline callers still
        /// get the cached rows.
        /// </summary>
        public virtual async Task<List<T>> GetItemsAsync(bool forceRefresh = false, Expression<Func<T, bool>> whereClauses = null)
        {
            try
            {

                if (forceRefresh && Functions.IsInternetAvailable(false))
                {
                    // Runs with DownloadItemsAsync defaults, so the table is dropped and refilled
                    // from the server before the local read below.
                    await DownloadItemsAsync();
                }

                return await GetItemsLocalAsync(whereClauses);
            }
            catch (OperationCanceledException ex)
            { throw ex; }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public virtual async Task<List<T>> GetItemsLocalAsync(Expression<Func<T, bool>> whereClauses = null)
        {
            try
            {
                // The optional filter is attached to the table query before it runs; with a null
                // filter every row is returned.
                var query = App.LocalDatabase.ConnectionAsync.Table<T>();
                if (whereClauses != null)
                {
                    query = query.Where(whereClauses);
                }

                return await query.ToListAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public virtual List<T> GetItemsLocal(Expression<Func<T, bool>> whereClauses = null)
        {
            try
            {
                // Blocking counterpart of GetItemsLocalAsync, using the synchronous connection.
                var query = App.LocalDatabase.Connection.Table<T>();
                if (whereClauses != null)
                {
                    query = query.Where(whereClauses);
                }

                return query.ToList();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public virtual async Task<List<T>> GetItemsLiveAsync(bool requireToken = true, CancellationToken? cancellationToken = null)
        {

            try
            {
                // Mock mode waits one second to imitate network latency, then returns MockItems as
                // it stands.
                if (UseMockData)
                {
                    await Task.Delay(1000);
                    return MockItems;
                }

                var uri = UriHelper.CombineUri(new string[] { App.SettingsService.ApiConnectionString, ApiUrlBase ?? "" });
                List<T> items = await _requestProvider.GetAsync<List<T>>(uri, requireToken, cancellationToken);

                // A request that completes after cancellation was requested still ends in
                // OperationCanceledException instead of returning its data.
                if (cancellationToken != null)
                    if (cancellationToken.Value.IsCancellationRequested)
                    {
                        cancellationToken.Value.ThrowIfCancellationRequested();
                    }

                return items;
            }
            catch (OperationCanceledException ex)
            { throw ex; }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Overload that always requires a token.
        /// </summary>
        public virtual async Task<List<T>> GetItemsLiveAsync_WithParams(string uri, params string[] parameters)
        {
            try
            {
                return await GetItemsLiveAsync_WithParams(uri, true, parameters);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The caller supplies the full base uri; unlike GetItemsLiveAsync, ApiConnectionString is
        /// not prepended, and no cancellation token is passed on.
        /// </summary>
        public virtual async Task<List<T>> GetItemsLiveAsync_WithParams(string uri, bool isTokenRequired, params string[] parameters)
        {
            try
            {
                if (UseMockData)
                {
                    await Task.Delay(1000);
                    return MockItems;
                }

                // Each parameter becomes a path segment in order, and an empty string is sent as
                // the literal segment null, e.g. parameters "7" and "" add the segments 7 then
                // null.
                foreach (var item in parameters)
                {
                    if (item.Length > 0)
                        uri = UriHelper.CombineUri(new string[] { uri, item });
                    else
                        uri = UriHelper.CombineUri(new string[] { uri, "null" });
                }

                return await _requestProvider.GetAsync<List<T>>(uri, isTokenRequired);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the rows written locally, or null with nothing written when the server returns
        /// null.
        /// </summary>
        public virtual async Task<List<T>> DownloadItemsAsync(bool clearExisting = true, CancellationToken? cancellationToken = null)
        {
            try
            {
                var liveData = await GetItemsLiveAsync(true, cancellationToken);

                if (liveData != null)
                {
                    // IsSubclassOf is false for BaseModelTable itself, so only derived models get
                    // sync stamps and keep their pending rows.
                    if (typeof(T).IsSubclassOf(typeof(BaseModelTable)))
                    {
                        // Server rows are stamped as synced now, so GetItemsNotSyncedAsync does
                        // not upload them back.
                        liveData = liveData.Select(x => {
                            var local = x as BaseModelTable;
                            local.IsSynced = true;
                            local.SyncedAt = DateTimeOffset.Now;
                            return x;
                        }).ToList();

                        // Local rows never uploaded are written back with the server's, so clearing the table keeps them.
                        if (clearExisting)
                            liveData.AddRange((await GetItemsNotSyncedAsync()).Where(x => !liveData.Any(l => (l as BaseModelTable).GUID == (x as BaseModelTable).GUID)));
                    }

                    // Example: server rows A and B plus unsynced local rows B and C give A, B and
                    // C, with the server's copy of B; when clearExisting is false, the rows are
                    // inserted into the existing table instead.
                    await InsertRangeLocalAsync(liveData, clearExisting);
                }

                return liveData;
            }
            catch (OperationCanceledException ex)
            { throw ex; }
            catch (Exception ex)
            { ExceptionHandler.LogException(ex); throw ex; }
        }

        public virtual T GetItemLocal(Guid guid)
        {
            try
            {
                // Looks up by primary key, so guid must match the key type of T's table mapping.
                return App.LocalDatabase.Connection.Find<T>(guid);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex); throw ex;
            }
        }

        /// <summary>
        /// id becomes the last path segment, e.g. 42 gives the segments ApiConnectionString,
        /// ApiUrlBase and 42; mock mode returns the first mock item with no delay.
        /// </summary>
        public virtual async Task<T> GetItemLiveAsync(int id)
        {
            try
            {
                if (UseMockData)
                {
                    return MockItems.FirstOrDefault();
                }

                var uri = UriHelper.CombineUri(new string[] { App.SettingsService.ApiConnectionString, ApiUrlBase ?? "", string.Format("{0}", id) });
                return await _requestProvider.GetAsync<T>(uri, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Single-item counterpart of GetItemsLiveAsync_WithParams: same segment building, always
        /// with a token.
        /// </summary>
        public virtual async Task<T> GetItemLiveAsync_WithParams(string uri, params string[] parameters)
        {
            try
            {
                if (UseMockData)
                {
                    await Task.Delay(1000);
                    return MockItems.FirstOrDefault();
                }

                foreach (var item in parameters)
                {
                    if (item.Length > 0)
                        uri = UriHelper.CombineUri(new string[] { uri, item });
                    else
                        uri = UriHelper.CombineUri(new string[] { uri, "null" });
                }

                return await _requestProvider.GetAsync<T>(uri, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public virtual async Task InsertRangeLocalAsync(List<T> items, bool clearExisting = false)
        {
            try
            {
                // Every local write in this class takes this semaphore first and releases it in
                // finally, so writers through App.LocalDatabase run one at a time.
                await App.LocalDatabase.Semaphore.WaitAsync();

                await App.LocalDatabase.ConnectionAsync.RunInTransactionAsync(tran =>
                {
                    // The drop and the recreate run in the same transaction as the insert, so an
                    // exception while inserting undoes the wipe as well.
                    if (clearExisting)
                    {
                        tran.DropTable<T>();
                        tran.CreateTable<T>();
                    }

                    tran.InsertAll(items, true);
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
            finally
            {
                App.LocalDatabase.Semaphore.Release();
            }
        }

        /// <summary>
        /// Saved rows are flagged as unsynced so the next upload picks them up.
        /// </summary>
        public virtual async Task InsertOrReplaceItemLocalAsync(T item, bool autoSync = false)
        {
            try
            {
                try
                {
                    await App.LocalDatabase.Semaphore.WaitAsync();

                    var local = item as BaseModelTable;
                    if (local != null)
                    {
                        local.IsSynced = false;
                        local.SyncedAt = null;
                    }

                    await App.LocalDatabase.ConnectionAsync.InsertOrReplaceAsync(item);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // Released before the optional upload, because that path ends in
                    // UpdateLocalItemsAfterSync, which waits on the same semaphore.
                    App.LocalDatabase.Semaphore.Release();
                }

                // Not awaited: the upload runs in the background, and its failures go to
                // ExceptionHandler.HandleException rather than to this caller.
                if (autoSync)
                    UploadAllPending();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public virtual async Task InsertItemLocalAsync(T item)
        {
            try
            {
                await App.LocalDatabase.Semaphore.WaitAsync();

                // A plain insert leaves the sync flags untouched; a duplicate key makes it throw,
                // and the error is logged and rethrown.
                await App.LocalDatabase.ConnectionAsync.InsertAsync(item);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
            finally
            {
                App.LocalDatabase.Semaphore.Release();
            }
        }

        /// <summary>
        /// Posts one item to the base URI and returns the server's copy; in mock mode, the item
        /// itself comes back after one second.
        /// </summary>
        public virtual async Task<T> InsertOrUpdateItemLiveAsync(T item)
        {
            try
            {
                if (UseMockData)
                {
                    await Task.Delay(1000);
                    return item;
                }

                var uri = UriHelper.CombineUri(new string[] { App.SettingsService.ApiConnectionString, ApiUrlBase ?? "" });

                var result = await _requestProvider.PostAsync<T>(uri, item, "", true);

                if (result != null)
                {
                    // Only the local item, if its GUID matches the result, is stamped as synced;
                    // the server copy itself is not stored.
                    if (IsLocalData)
                        await UpdateLocalItemsAfterSync(new List<T> { item }, new List<T> { result });
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper: errors go to HandleException instead of to the caller.
        /// </summary>
        public virtual async void InsertOrUpdateItemLive(T item)
        {
            try
            {
                await InsertOrUpdateItemLiveAsync(item);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public virtual async Task<List<T>> InsertRangeLiveAsync(List<T> items, CancellationToken? cancellationToken = null)
        {
            try
            {
                // The Range suffix is added to ApiUrlBase as text before combining, and the whole
                // list goes in one POST.
                var uri = UriHelper.CombineUri(new string[] { App.SettingsService.ApiConnectionString, ApiUrlBase + "/Range" });

                var liveResult = await _requestProvider.PostAsync<List<T>>(uri, items, "", true, cancellationToken);

                // Same late-cancellation check as in GetItemsLiveAsync.
                if (cancellationToken != null)
                    if (cancellationToken.Value.IsCancellationRequested)
                    {
                        cancellationToken.Value.ThrowIfCancellationRequested();
                    }

                // Local stamps are written only for a non-empty result with IsLocalData set;
                // either way, the server list is returned.
                if (liveResult != null)
                    if (liveResult.Count > 0)
                    {
                        if (IsLocalData)
                        {
                            await UpdateLocalItemsAfterSync(items, liveResult);

                            return liveResult;
                        }
                    }

                return liveResult;
            }
            catch (OperationCanceledException ex)
            { throw ex; }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Each local item whose GUID appears in liveItems is stamped as synced, and the rest stay
        /// pending for the next upload; e.g. uploading A and B with a response holding only A marks
        /// A as synced and leaves B queued.
        /// </summary>
        public virtual async Task UpdateLocalItemsAfterSync(List<T> localItems, List<T> liveItems)
        {
            try
            {
                await App.LocalDatabase.Semaphore.WaitAsync();

                await App.LocalDatabase.ConnectionAsync.RunInTransactionAsync(transaction =>
                {
                    try
                    {
                        if (typeof(T).IsSubclassOf(typeof(BaseModelTable)))
                        {
                            localItems = localItems.Select(x =>
                            {
                                var localTable = x as BaseModelTable;

                                if (liveItems.Select(l => (l as BaseModelTable)).Where(l => l.GUID == localTable.GUID).Any())
                                {
                                    localTable.IsSynced = true;
                                    localTable.SyncedAt = DateTimeOffset.Now;
                                }

                                return x;
                            }).ToList();
                        }

                        // Writes back every local item, including unmatched ones, which keep their
                        // unsynced flag.
                        transaction.UpdateAll(localItems, true);

                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        // Rolled back and rethrown so that the outer catch logs it while finally
                        // still releases the semaphore.
                        transaction.Rollback();
                        throw;
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
            finally
            {
                App.LocalDatabase.Semaphore.Release();
            }
        }

        /// <summary>
        /// Empties the table by dropping and recreating it, which also rebuilds it from T's current
        /// mapping.
        /// </summary>
        public virtual async Task DeleteAllLocalAsync()
        {
            try
            {
                await App.LocalDatabase.Semaphore.WaitAsync();

                await App.LocalDatabase.ConnectionAsync.RunInTransactionAsync(tran =>
                {
                    tran.DropTable<T>();
                    tran.CreateTable<T>();
                });
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);

                throw ex;
            }
            finally
            {
                App.LocalDatabase.Semaphore.Release();
            }
        }

        /// <summary>
        /// Local rows whose IsSynced flag is false; T is a BaseModelTable wherever this is called.
        /// </summary>
        public virtual async Task<List<T>> GetItemsNotSyncedAsync()
        {
            try
            {
                // Built by hand as x => x.IsSynced == false, because T carries no BaseModelTable
                // constraint; Expression.Property throws ArgumentException for a T without an
                // IsSynced property.
                var item = Expression.Parameter(typeof(T), "x");
                var notSynced = Expression.Lambda<Func<T, bool>>(Expression.Equal(Expression.Property(item, nameof(BaseModelTable.IsSynced)), Expression.Constant(false)), item);

                return await GetItemsLocalAsync(notSynced);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public virtual async Task<List<T>> UploadAllPendingAsync(CancellationToken? cancellationToken = null)
        {
            try
            {
                // Offline, null is returned without a read; online with nothing pending, the empty
                // list comes back; otherwise, the server's response list is returned.
                if (Functions.IsInternetAvailable(false))
                {
                    var itemsToUpload = await GetItemsNotSyncedAsync();

                    if (itemsToUpload != null)
                        if (itemsToUpload.Count > 0)
                        {
                            return await InsertRangeLiveAsync(itemsToUpload, cancellationToken);
                        }

                    return itemsToUpload;
                }

                return null;
            }
            catch (OperationCanceledException ex)
            { throw ex; }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper used by InsertOrReplaceItemLocalAsync; failures go to
        /// HandleException.
        /// </summary>
        public virtual async void UploadAllPending()
        {
            try
            {
                await UploadAllPendingAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion
    }
}
