using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface ICameraPictureService
    {
        /// <summary>
        /// Insert or update an item. Do not check for existing.
        /// </summary>
        /// <returns>CameraPicture object saved/updated.</returns>
        Task<CameraPicture> InsertOrUpdateItemLiveAsync(CameraPicture item);

    }
}
