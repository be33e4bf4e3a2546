using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface IAccountRemovalRequestService
    {
        /// <summary>
        /// Insert or update an item. Do not check for existing.
        /// </summary>
        /// <returns>AccountRemovalRequest object saved/updated.</returns>
        Task<AccountRemovalRequest> InsertOrUpdateItemLiveAsync(AccountRemovalRequest item);

    }
}
