/*
 * Reads lists of any model from the server's api/genericv2 endpoints, using the type name or a
 * given module name as the path part. Each list call builds a URI from
 * App.SettingsService.ApiConnectionString and appends its own query string. It then goes through
 * GetItemsLiveAsync_Internal, which passes DefaultRequireToken to the request provider; the
 * constructor sets that property to true. GetItemLiveAsync instead always asks for a token and
 * returns the first element of the list the server sends back. Query values are appended as given,
 * without escaping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;
using GaltaDor.Services;
using GaltaDor.ViewModels;
using static GaltaDor.Enumerations;

namespace GaltaDor.Services
{
    public class GenericService : IGenericService
    {
        public readonly IRequestProvider _requestProvider;
        public readonly bool IsLocalData;
        const string _apiUrlBase = "api/genericv2";

        public bool DefaultRequireToken { get; set; }

        public GenericService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
            DefaultRequireToken = true;
        }

        /// <summary>
        /// The id is sent as its own path part, and the server answers with a list. A null or empty
        /// list gives default(T), which is null for a class.
        /// </summary>
        public async Task<T> GetItemLiveAsync<T>(int id)
        {
            try
            {
                string endpointName = typeof(T).Name;

                string uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, _apiUrlBase, endpointName, $"{id}");

                T returnResult = default(T);

                // Passes true directly, so this call requires a token whatever DefaultRequireToken
                // is set to.
                var items = await _requestProvider.GetAsync<List<T>>(uri, true);

                if (items != null)
                {
                    returnResult = items.FirstOrDefault();
                }

                return returnResult;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        public async Task<List<T>> GetItemsLiveAsync<T>() where T : new()
        {
            try
            {
                string endpointName = typeof(T).Name;

                string uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, _apiUrlBase, endpointName);
                return await GetItemsLiveAsync_Internal<T>(uri);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Same as the parameterless overload, but the path part is the module string as given
        /// rather than the type name.
        /// </summary>
        public async Task<List<T>> GetItemsLiveAsync<T>(string module) where T : new()
        {
            try
            {
                string uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, _apiUrlBase, module);
                return await GetItemsLiveAsync_Internal<T>(uri);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        public async Task<List<T>> GetItemsLiveAsync_WithParams<T>(int? per_page = null, int? page = null, string fields = "", string sort_by = "", ApiSortOrder? sort_order = null) where T : new()
        {
            try
            {
                string endpointName = typeof(T).Name;

                string uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, _apiUrlBase, endpointName);

                // The first parameter present takes '?' and every later one '&'. For example,
                // per_page 20 and page 2 give "?per_page=20&page=2", and no parameters leave the
                // URI bare.
                string queryStringDelimiter = "?";
                string queryString = "";
                if (per_page != null)
                {
                    queryString += queryStringDelimiter + $"per_page={per_page}";
                    queryStringDelimiter = "&";
                }
                if (page != null)
                {
                    queryString += queryStringDelimiter + $"page={page}";
                    queryStringDelimiter = "&";
                }
                if (!String.IsNullOrEmpty(fields))
                {
                    queryString += queryStringDelimiter + $"fields={fields}";
                    queryStringDelimiter = "&";
                }
                if (!String.IsNullOrEmpty(sort_by))
                {
                    queryString += queryStringDelimiter + $"sort_by={sort_by}";
                    queryStringDelimiter = "&";
                }
                if (sort_order != null)
                {
                    // The enum goes through string interpolation, so its member name, not its
                    // number, ends up in the URL.
                    queryString += queryStringDelimiter + $"sort_order={sort_order}";
                    queryStringDelimiter = "&";
                }

                uri += queryString;

                return await GetItemsLiveAsync_Internal<T>(uri);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        public async Task<List<T>> GetItemsLiveAsync_Search<T>(string criteria, int? per_page = null, int? page = null, string fields = "", string sort_by = "", ApiSortOrder? sort_order = null, string moduleName = "", bool includeInactive = false) where T : new()
        {
            try
            {
                // An empty moduleName falls back to the type name. This is how SearchLiveAsync
                // targets LoyaltyMemberContact while still getting Contact objects back.
                if (string.IsNullOrEmpty(moduleName))
                {
                    moduleName = typeof(T).Name;
                }

                string uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, _apiUrlBase, moduleName, "search");

                string queryStringDelimiter = "?";

                //default where statement to grab only active records
                string whereClauses = "";
                // Unless includeInactive is set, every search is limited to active records. The
                // caller's criteria is wrapped in parentheses so its own :or: terms stay grouped
                // under the :and:. For example, criteria "A:or:B" gives
                // "IsActive:equals:1:and:(A:or:B)".
                if (!includeInactive)
                {
                    whereClauses = "IsActive:equals:1";
                }

                //add the main search criteria
                if (!string.IsNullOrEmpty(criteria))
                {
                    whereClauses += (string.IsNullOrEmpty(whereClauses) ? "" : ":and:") + "(" + criteria + ")";
                }

                // criteria= is always sent; with includeInactive true and no criteria, it goes out
                // empty.
                uri += $"{queryStringDelimiter}criteria={whereClauses}";
                // From here on every parameter uses '&', since criteria has already taken '?'.
                queryStringDelimiter = "&";

                if (per_page != null)
                {
                    uri += queryStringDelimiter + $"per_page={per_page}";
                }
                if (page != null)
                {
                    uri += queryStringDelimiter + $"page={page}";
                }
                if (!String.IsNullOrEmpty(fields))
                {
                    uri += queryStringDelimiter + $"fields={fields}";
                }
                if (!String.IsNullOrEmpty(sort_by))
                {
                    uri += queryStringDelimiter + $"sort_by={sort_by}";
                }
                if (sort_order != null)
                {
                    uri += queryStringDelimiter + $"sort_order={sort_order}";
                }

                return await GetItemsLiveAsync_Internal<T>(uri);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        private async Task<List<T>> GetItemsLiveAsync_Internal<T>(string uri) where T : new()
        {
            try
            {
                // DefaultRequireToken is read on each call, so a change to it applies to the list
                // calls that follow.
                return await _requestProvider.GetAsync<List<T>>(uri, DefaultRequireToken);
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call to it fails to compile.
        /// DefaultRequireToken stays settable through its public setter.
        /// </summary>
        [Obsolete("This method is deprecated, please use dedicated service/controller instead.", true)]
        public void SetTokenRequired(bool required)
        {
            try
            {
                DefaultRequireToken = required;
            }
            catch (Exception e)
            {
                ExceptionHandler.LogException(e);
                throw e;
            }
        }
    }
}
