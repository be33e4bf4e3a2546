/*
 * Serves CityLocation rows through the shared data service at api/CityLocation with mock mode off,
 * and adds one live lookup that fetches the cities of a given country.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class CityLocationService : BaseDataService<CityLocation>, ICityLocationService
    {
        public CityLocationService(IRequestProvider requestProvider) : base(requestProvider, "api/CityLocation", useMockData: false) { }

        public async Task<List<CityLocation>> Get_ByCountry(int countryID)
        {
            try
            {
                var uri = UriHelper.CombineUri(new string[] { App.SettingsService.ApiConnectionString, ApiUrlBase ?? "" });
                // The country ID becomes a path segment after the base URI, e.g. 12 gives
                // api/CityLocation then 12; false is passed for the token requirement.
                return await base.GetItemsLiveAsync_WithParams(uri, false, countryID.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
