/*
 * Declares identity operations: building authorization and logout request strings, and getting a
 * UserToken with or without username and password, or refreshing it.
 */
using JalteTo.Mobile.Core.Models;
using System.Threading.Tasks;

namespace JalteTo.Mobile.Core.Services
{
    public interface IIdentityService
    {
        string CreateAuthorizationRequest();

        string CreateLogoutRequest(string token);

        Task<UserToken> GetTokenAsync();

        Task<UserToken> GetTokenAsync(string username, string password);

        Task<UserToken> RefreshTokenAsync();
    }
}
