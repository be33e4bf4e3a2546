/*
 * Sends HTTP requests to the API and turns JSON responses into typed results. Each call asks
 * CreateHttpClient for a new client, which carries the app version, tenant and, when required, a
 * bearer token. It returns null when there is no connection or no token can be obtained, and the
 * caller then returns a default value without sending. Most methods pass the response to
 * HandleResponse, which may show a toast for a failure status and makes the typed methods return
 * default instead of throwing. Other errors are logged and rethrown.
 */
using Acr.UserDialogs;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using JalteTo.Mobile.Core.Models;
using JalteTo.Mobile.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaDor.Services
{
    /// <summary>
    /// Provides HTTP verbs like get, post, etc
    /// Apply different policies to different status codes
    /// </summary>
    public class RequestProvider : IRequestProvider
    {
        /// <summary>
        /// Used only by CreateHttpClient, to fetch a new token when the stored one is missing or
        /// about to expire.
        /// </summary>
        private readonly IIdentityService _identityService;

        /// <summary>
        /// Builds a new settings object on each access, so a caller that changes one does not
        /// affect others. Responses are read with camel-case names, UTC dates, omitted nulls and
        /// enums as strings. Request bodies are written with Json.NET's default settings.
        /// </summary>
        public static JsonSerializerSettings SerializerSettings
        {
            get
            {
                return new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
                };
            }
        }

        public RequestProvider(IIdentityService identityService)
        {
            try
            {
                _identityService = identityService;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns default(TResult) both when no request could be sent and when the status is not a
        /// success, so a null result does not tell these cases apart.
        /// </summary>
        public async Task<TResult> GetAsync<TResult>(string uri, bool requireToken = true, CancellationToken? cancellationToken = null)
        {
            try
            {
                HttpClient httpClient = await CreateHttpClient(requireToken);
                if (httpClient == null)
                {
                    return default(TResult);
                }

                HttpResponseMessage response;
                // The token is passed only when one was given; otherwise the overload without one
                // is used.
                if (cancellationToken != null)
                {
                    response = await httpClient.GetAsync(uri, cancellationToken.Value);
                }
                else
                {
                    response = await httpClient.GetAsync(uri);
                }

                if (!(await HandleResponse(response)))
                {
                    return default(TResult);
                }

                string content = await response.Content.ReadAsStringAsync();
                // Parsing runs on the thread pool through Task.Run, which keeps it off the calling
                // thread.
                return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(content, SerializerSettings));
            }
            catch(OperationCanceledException oce)
            {
                // Cancellation is caught before the general handler, so it is rethrown without
                // being logged as an error.
                throw oce;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sends data serialized as JSON and reads the reply the same way as GetAsync, with an
        /// optional extra header and cancellation token.
        /// </summary>
        public async Task<TResult> PostAsync<TResult>(string uri, object data, string header = "", bool requireToken = true, CancellationToken? cancellationToken = null)
        {
            try
            {
                HttpClient httpClient = await CreateHttpClient(requireToken);
                if (httpClient == null)
                {
                    return default(TResult);
                }

                // AddHeaderParameter uses the string as a header name and gives it a new random
                // GUID as its value. For example, header "X-Request" gets a different GUID on each
                // call.
                if (!string.IsNullOrEmpty(header))
                    AddHeaderParameter(httpClient, header);

                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response;
                if(cancellationToken != null)
                {
                    response = await httpClient.PostAsync(uri, content, cancellationToken.Value);
                }
                else
                {
                    response = await httpClient.PostAsync(uri, content);
                }
                    

                if(!(await HandleResponse(response)))
                {
                    return default(TResult);
                }

                string responseContent = await response.Content.ReadAsStringAsync();
                return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(responseContent, SerializerSettings));
            }
            catch (OperationCanceledException oce)
            {
                throw oce;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the raw response without HandleResponse, so no toast is shown and the caller
        /// must check the status. Null here means only that no client could be created.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(string uri, object data, string header = "", bool requireToken = true, bool canShowToast = true)
        {
            try
            {
                HttpClient httpClient = await CreateHttpClient(requireToken);
                if (httpClient == null)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(header))
                    AddHeaderParameter(httpClient, header);

                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await httpClient.PostAsync(uri, content);

                // The body is read so that it can be written to the console when the status is not
                // a success.
                string responseContent = await response.Content.ReadAsStringAsync();

                if(!response.IsSuccessStatusCode)
                    Console.WriteLine(responseContent);

                return response;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Like the JSON post above, but with a typed body and control over the failure toast
        /// through canShowToast.
        /// </summary>
        public async Task<TResult> PostAsync<TResult, TParameter>(string uri, TParameter data, string header = "", bool requireToken = true, bool canShowToast = true)
        {
            try
            {
                HttpClient httpClient = await CreateHttpClient(requireToken);
                if (httpClient == null)
                {
                    return default(TResult);
                }

                if (!string.IsNullOrEmpty(header))
                    AddHeaderParameter(httpClient, header);

                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await httpClient.PostAsync(uri, content);

                bool success = await HandleResponse(response, canShowToast);

                // The body is read before the success check, although it is used only on success.
                string responseContent = await response.Content.ReadAsStringAsync();

                if (!success)
                {
                    return default(TResult);
                }

                return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(responseContent, SerializerSettings));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Posts an already form-encoded string, for example "a=1&amp;b=2", rather than serializing
        /// an object.
        /// </summary>
        public async Task<TResult> PostAsync<TResult>(string uri, string data, string clientId, string clientSecret, bool requireToken = true)
        {
            try
            {
                HttpClient httpClient = await CreateHttpClient(requireToken);
                if (httpClient == null)
                {
                    return default(TResult);
                }

                if (!string.IsNullOrWhiteSpace(clientId) && !string.IsNullOrWhiteSpace(clientSecret))
                {
                    // When both values are non-blank, this Basic header replaces any bearer header
                    // that CreateHttpClient set on the same client.
                    AddBasicAuthenticationHeader(httpClient, clientId, clientSecret);
                }

                var content = new StringContent(data);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

                HttpResponseMessage response = await httpClient.PostAsync(uri, content);

                if (!(await HandleResponse(response)))
                {
                    return default(TResult);
                }

                string responseContent = await response.Content.ReadAsStringAsync();
                return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(responseContent, SerializerSettings));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The body and the parsed reply share the type TResult, so the server is expected to echo
        /// back the same shape.
        /// </summary>
        public async Task<TResult> PutAsync<TResult>(string uri, TResult data, string header = "", bool requireToken = true, bool canShowToast = true)
        {
            try
            {
                HttpClient httpClient = await CreateHttpClient(requireToken);
                if (httpClient == null)
                {
                    return default(TResult);
                }

                if (!string.IsNullOrEmpty(header))
                    AddHeaderParameter(httpClient, header);

                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await httpClient.PutAsync(uri, content);

                if (!(await HandleResponse(response, canShowToast)))
                {
                    return default(TResult);
                }

                string responseContent = await response.Content.ReadAsStringAsync();
                return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(responseContent, SerializerSettings));
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        public async Task DeleteAsync(string uri, bool requireToken = true)
        {
            try
            {
                HttpClient httpClient = await CreateHttpClient(requireToken);
                if (httpClient == null)
                    return;

                // Only a missing connection or token makes this return without sending. A failure
                // status throws, so the caller does not take the delete as done.
                (await httpClient.DeleteAsync(uri)).EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Creates a new HttpClient for every request. The &amp;&amp; binds tighter than the ||, so
        /// a token is fetched when none is stored, or when an expiry is set and falls within the
        /// next minute. For example, with an expiry at 10:00:30 and the time now 10:00:00, 10:00:30
        /// is earlier than 10:01:00, so the token is refreshed.
        /// </summary>
        private async Task<HttpClient> CreateHttpClient(bool requireToken)
        {
            try
            {
                if (!Functions.IsInternetAvailable(true))
                {
                    return null;
                }

                HttpClient httpClient = new HttpClient(new HttpClientHandler());
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Add("ApplicationVersion", Functions.GetApplicationVersion());
                httpClient.DefaultRequestHeaders.Add("TenantGUID", App.SettingsService.TenantGUID);

                if (requireToken)
                {
                    if (string.IsNullOrEmpty(App.SettingsService.AccessToken) || App.SettingsService.TokenExpiryDateTime != null && App.SettingsService.TokenExpiryDateTime < DateTimeOffset.Now.AddMinutes(1))
                    {
                        // The stored identifier and password are used to log in again.
                        UserToken userToken = await _identityService.GetTokenAsync(App.SettingsService.Identifier, App.SettingsService.Password);

                        if (userToken == null)
                        {
                            // Only a user who was logged in is logged out, told about it and sent
                            // to a new login page; in either case null stops the request.
                            if (App.SettingsService.IsLoggedIn)
                            {
                                App.SettingsService.Logout();
                                await CoreMessageDialog.ShowAsync(Translator.Translate("UserAccountStatusChanged"));
                                Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new Views.LoginView());
                            }
                            return null;
                        }
                    }

                    // The header is read again from settings, not from userToken. If no token is
                    // stored, the request goes without an Authorization header.
                    if (!string.IsNullOrEmpty(App.SettingsService.AccessToken))
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.SettingsService.AccessToken);
                }

                return httpClient;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds a header whose name is the given parameter and whose value is a new GUID. A null
        /// client or an empty name leaves the client unchanged.
        /// </summary>
        private void AddHeaderParameter(HttpClient httpClient, string parameter)
        {
            try
            {
                if (httpClient == null)
                    return;

                if (string.IsNullOrEmpty(parameter))
                    return;

                httpClient.DefaultRequestHeaders.Add(parameter, Guid.NewGuid().ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sets the Authorization header to Basic credentials when both values are non-blank;
        /// otherwise it leaves the header as it was.
        /// </summary>
        private void AddBasicAuthenticationHeader(HttpClient httpClient, string clientId, string clientSecret)
        {
            try
            {
                if (httpClient == null)
                    return;

                if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret))
                    return;

                httpClient.DefaultRequestHeaders.Authorization = new BasicAuthenticationHeaderValue(clientId, clientSecret);
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true for 2xx statuses. For any other status it returns false, and when
        /// canShowToast is set it shows the status name as a toast, such as "NotFound" for 404. 401
        /// and 403 show no toast, because the token logic in CreateHttpClient handles login state.
        /// </summary>
        private async Task<bool> HandleResponse(HttpResponseMessage response, bool canShowToast = true)
        {
            try
            {
                if (!response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();

                    if (canShowToast && response.StatusCode != HttpStatusCode.Forbidden && response.StatusCode != HttpStatusCode.Unauthorized)
                    {
                        MessageDialog.Toast(response.StatusCode.ToString());
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
