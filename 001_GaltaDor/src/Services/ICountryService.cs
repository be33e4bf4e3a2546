/*
 * Fetches the full Country list, taking no filter parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface ICountryService
    {
        Task<List<Country>> GetItemsLiveAsync();
    }
}
