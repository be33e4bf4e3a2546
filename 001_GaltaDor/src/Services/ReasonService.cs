/*
 * Fetches reason lists from the API filtered by a system reason type; the request itself goes
 * through the injected request provider and the base data service's URL root.
 */
using System;
using System.Collections.Generic;
using GaltaDor.Models;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Services;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Exceptions;

namespace GaltaDor.Services
{
    public class ReasonService : BaseDataService<Reason>, IReasonService
    {
        public ReasonService(IRequestProvider requestProvider) : base(requestProvider, "api/Reason")
        {

        }

        public async Task<List<Reason>> GetItemsLiveAsync(Enumerations.SystemReasonType type)
        {
            try
            {
                // The enum is cast to int, so its numeric value rather than its name becomes the
                // last URI segment; offline or failed requests come back as null from GetAsync.
                var uri = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, ApiUrlBase, ((int)(type)).ToString());
                return await _requestProvider.GetAsync<List<Reason>>(uri);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
