/*
 * Logs in to Node-RED with the configured user name and password and caches the returned access
 * token for the API requests. It is registered as a singleton, so one cached token is shared, and
 * a one-slot semaphore guards both reading and clearing it. The token stays cached until
 * ClearAccessToken runs, which the token handler calls after a 401 or 403.
 */
using Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Serialization;
using Microsoft.Extensions.Options;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Security
{
    internal class NodeRedApiTokenService
    {
        private readonly NodeRedApiOptions _options;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Concurrent callers with no cached token wait here, so only the first sends a login
        /// request and the rest reuse its result.
        /// </summary>
        private readonly SemaphoreSlim _mutex = new SemaphoreSlim(1, 1);
        private NodeRedApiToken _token;

        public NodeRedApiTokenService(
            IOptions<NodeRedApiOptions> options,
            IHttpClientFactory httpClientFactory)
        {
            _options = options.Value;
            _httpClientFactory = httpClientFactory;
        }

        public async Task<string> GetAccessToken()
        {
            await _mutex.WaitAsync();
            try
            {
                if (!IsValid(_token))
                {
                    _token = await RequestToken();
                }

                return _token.AccessToken;
            }
            finally
            {
                _mutex.Release();
            }
        }

        private bool IsValid(NodeRedApiToken token)
        {
            // Any cached token counts as valid; no expiry is checked.
            return token != null;
        }

        public void ClearAccessToken()
        {
            _mutex.Wait();
            try
            {
                _token = null;
            }
            finally
            {
                _mutex.Release();
            }
        }

        private async Task<NodeRedApiToken> RequestToken()
        {
            try
            {
                // This named client has no token handler, so logging in does not recurse into
                // GetAccessToken.
                using var httpClient = _httpClientFactory.CreateClient("NodeRedApiTokenClient");

                var loginRequest = new
                {
                    client_id = "node-red-admin",
                    grant_type = "password",
                    scope = "*",
                    username = _options.UserName,
                    password = _options.Password
                };
                var response = await httpClient.PostAsJsonAsync("auth/token", loginRequest);

                if (!response.IsSuccessStatusCode)
                {
                    var errorDetails = await response.Content.ReadAsStringAsync();
                    throw new NodeRedApiException(response.StatusCode, errorDetails);
                }

                try
                {
                    // Snake-case naming maps the reply's access_token field to AccessToken.
                    return await response.Content.ReadAsAsync<NodeRedApiToken>(new[] { new NodeRedApiFormatter() });
                }
                catch (Exception ex)
                {
                    throw new NodeRedApiException("Response could not be parsed", ex);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the exceptions thrown above, is wrapped again; e.g. a
                // 401 from auth/token reaches callers with StatusCode null here and Unauthorized
                // on the inner exception.
                throw new NodeRedApiException("Unable to retrieve access token", ex);
            }
        }
    }
}
