/*
 * Fetches the Outlet list; callers can drop the token requirement and pass an optional
 * cancellation token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaDor.Models;
using System.Linq.Expressions;
using System.Threading;

namespace GaltaDor.Services
{
    public interface IOutletService
    {
        Task<List<Outlet>> GetItemsLiveAsync(bool requireToken = true, CancellationToken? cancellationToken = null);
    }
}
