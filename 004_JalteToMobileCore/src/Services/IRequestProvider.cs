/*
 * Declares asynchronous HTTP GET, POST, PUT and DELETE calls that return typed results or a raw
 * response, each with a requireToken flag that defaults to true and some taking a cancellation
 * token, an extra header or a canShowToast flag.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace JalteTo.Mobile.Core.Services
{
    public interface IRequestProvider
    {
        Task<TResult> GetAsync<TResult>(string uri, bool requireToken = true, CancellationToken? cancellationToken = default);

        Task<TResult> PostAsync<TResult>(string uri, object data, string header = "", bool requireToken = true, CancellationToken? cancellationToken = default);

        Task<HttpResponseMessage> PostAsync(string uri, object data, string header = "", bool requireToken = true, bool canShowToast = true);

        Task<TResult> PostAsync<TResult, TParameter>(string uri, TParameter data, string header = "", bool requireToken = true, bool canShowToast = true);

        /// <summary>
        /// This overload takes a client ID and client secret along with string data, in place of a
        /// header.
        /// </summary>
        Task<TResult> PostAsync<TResult>(string uri, string data, string clientId, string clientSecret, bool requireToken = true);

        Task<TResult> PutAsync<TResult>(string uri, TResult data, string header = "", bool requireToken = true, bool canShowToast = true);

        Task DeleteAsync(string uri, bool requireToken = true);
    }
}
