/*
 * Provides the data service for account removal requests by pointing the shared base data service
 * at the "api/AccountRemovalRequest" route.
 */
using JalteTo.Mobile.Core.Services;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public class AccountRemovalRequestService : BaseDataService<AccountRemovalRequest>, IAccountRemovalRequestService
    {
        public AccountRemovalRequestService(IRequestProvider requestProvider) : base(requestProvider, "api/AccountRemovalRequest", false, false)
        {
        }
    }
}
