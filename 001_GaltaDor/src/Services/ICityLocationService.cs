/*
 * Returns the CityLocation records for a country, given its integer ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface ICityLocationService
    {
        Task<List<CityLocation>> Get_ByCountry(int countryID);
    }
}
