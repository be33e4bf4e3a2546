/*
 * Data service for Country records at "api/Country". Its GetItemsLiveAsync overload takes no
 * arguments and forwards to the base live fetch with false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;
using GaltaDor.Services;

namespace GaltaDor.Services
{
    public class CountryService : BaseDataService<Country>, ICountryService
    {
        public CountryService(IRequestProvider requestProvider)
            : base(requestProvider, "api/Country", false, false)
        {
        }

        public Task<List<Country>> GetItemsLiveAsync()
        {
            return base.GetItemsLiveAsync(false);
        }
    }
}
