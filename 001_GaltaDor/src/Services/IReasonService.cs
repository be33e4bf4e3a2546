/*
 * Returns the Reason list for a given SystemReasonType value.
 */
using static GaltaDor.Enumerations;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface IReasonService
    {
        Task<List<Reason>> GetItemsLiveAsync(SystemReasonType type);
    }
}
