/*
 * Exposes Outlet records through the inherited BaseDataService members at the "api/outlet" route,
 * adding no members of its own.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class OutletService : BaseDataService<Outlet>, IOutletService
    {
        public OutletService(IRequestProvider requestProvider) : base(requestProvider, "api/outlet", false, false)
        {
        }

    }
}
