using static GaltaDor.Enumerations;
using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface ILoyaltyMemberSessionService
    {
        /// <summary>
        /// Login required for consumer in order to access API.
        /// </summary>
        Task<LoyaltyMemberSession> LoginAsync(SystemLoginType type);

        Task<LoyaltyMemberSession> LogoutAsync();
    }
}
