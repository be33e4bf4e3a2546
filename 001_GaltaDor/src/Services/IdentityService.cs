/*
 * Builds authorize and end-session URLs under ApiConnectionString and requests tokens with
 * IdentityModel's HttpClient extensions. Password and client-credential requests share one path
 * through GetTokenAsync, and a refresh reuses the stored refresh token. Every token answer passes
 * through StoreToken, which decides between writing the settings and returning null. Each method
 * logs an exception through ExceptionHandler before rethrowing it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Services;

namespace GaltaDor.Services
{
    /// <summary>
    /// Gets bearer tokens from the token endpoint of the API named by ApiConnectionString: the
    /// member's identifier and PIN hash when given, otherwise the app's client credentials. It
    /// has its own HttpClient, since RequestProvider asks this service for its tokens.
    /// </summary>
    public class IdentityService : IIdentityService
    {
        #region Fields

        /// <summary>
        /// Each path is joined to ApiConnectionString by UriHelper.CombineUri at the time of the
        /// request, so a changed connection string is picked up by the next call.
        /// </summary>
        private const string TokenPath = "connect/token";
        private const string AuthorizePath = "connect/authorize";
        private const string EndSessionPath = "connect/endsession";

        /// <summary>
        /// One client for the lifetime of the service, shared by every token request.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient();

        #endregion

        #region Methods

        /// <summary>
        /// Builds the authorization-code URL for the app's client id; it only forms the URL and
        /// sends nothing.
        /// </summary>
        public string CreateAuthorizationRequest()
        {
            try
            {
                return new RequestUrl(UriHelper.CombineUri(App.SettingsService.ApiConnectionString, AuthorizePath))
                    .CreateAuthorizeUrl(clientId: Definitions.TokenUserName, responseType: "code");
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The given token becomes the id_token_hint of the end-session URL; no request is made
        /// here.
        /// </summary>
        public string CreateLogoutRequest(string token)
        {
            try
            {
                return new RequestUrl(UriHelper.CombineUri(App.SettingsService.ApiConnectionString, EndSessionPath))
                    .CreateEndSessionUrl(idTokenHint: token);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Passing no username makes the overload below ask for an app token with client
        /// credentials instead of a member token.
        /// </summary>
        public Task<UserToken> GetTokenAsync()
        {
            try
            {
                return GetTokenAsync(string.Empty, string.Empty);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns null when the endpoint refuses the credentials or cannot be reached.
        /// </summary>
        public async Task<UserToken> GetTokenAsync(string username, string password)
        {
            try
            {
                string address = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, TokenPath);
                TokenResponse response;

                // Only the username decides the grant: a null or empty username takes the
                // client-credentials branch even when a password is given.
                if (!string.IsNullOrEmpty(username))
                {
                    response = await _httpClient.RequestPasswordTokenAsync(new PasswordTokenRequest
                    {
                        Address = address,
                        ClientId = Definitions.TokenUserName,
                        ClientSecret = Definitions.TokenPassword,
                        UserName = username,
                        Password = password
                    });
                }
                else
                {
                    response = await _httpClient.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
                    {
                        Address = address,
                        ClientId = Definitions.TokenUserName,
                        ClientSecret = Definitions.TokenPassword
                    });
                }

                return StoreToken(response);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Uses the refresh token last written by StoreToken. A refused refresh returns null and
        /// leaves the stored tokens unchanged.
        /// </summary>
        public async Task<UserToken> RefreshTokenAsync()
        {
            try
            {
                TokenResponse response = await _httpClient.RequestRefreshTokenAsync(new RefreshTokenRequest
                {
                    Address = UriHelper.CombineUri(App.SettingsService.ApiConnectionString, TokenPath),
                    ClientId = Definitions.TokenUserName,
                    ClientSecret = Definitions.TokenPassword,
                    RefreshToken = App.SettingsService.RefreshToken
                });

                return StoreToken(response);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// RequestProvider reads the token from the settings, so a good answer is stored there.
        /// </summary>
        private UserToken StoreToken(TokenResponse response)
        {
            try
            {
                // An error answer, or a success without an access token, returns before the
                // settings are touched.
                if (response.IsError || string.IsNullOrEmpty(response.AccessToken))
                {
                    return null;
                }

                // A missing refresh token is kept as an empty string. The expiry is counted from
                // the local clock on receipt: an ExpiresIn of 3600 received at 10:00 gives 11:00.
                var userToken = new UserToken
                {
                    AccessToken = response.AccessToken,
                    RefreshToken = response.RefreshToken ?? string.Empty,
                    TokenExpiryDateTime = DateTime.Now.AddSeconds(response.ExpiresIn)
                };

                App.SettingsService.AccessToken = userToken.AccessToken;
                App.SettingsService.RefreshToken = userToken.RefreshToken;
                App.SettingsService.TokenExpiryDateTime = userToken.TokenExpiryDateTime;

                return userToken;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        #endregion
    }
}
