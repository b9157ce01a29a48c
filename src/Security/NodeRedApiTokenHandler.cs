/*
 * Adds a bearer token and Node-RED headers to each outgoing API request and drops the cached token
 * when the server rejects it. The token comes from the shared token service, so most requests
 * reuse one cached value.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Security
{
    internal class NodeRedApiTokenHandler : DelegatingHandler
    {
        private readonly NodeRedApiTokenService _tokenService;

        public NodeRedApiTokenHandler(NodeRedApiTokenService tokenService)
        {
            _tokenService = tokenService;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var accessToken = await _tokenService.GetAccessToken();

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            // Requests under /flows ask for API version v2; a POST also sets the deployment type
            // to full.
            if (request.Method == HttpMethod.Get && IsFlowsRequest(request))
                request.Headers.Add("Node-RED-API-Version", "v2");
            else if (request.Method == HttpMethod.Post && IsFlowsRequest(request))
            {
                request.Headers.Add("Node-RED-API-Version", "v2");
                request.Headers.Add("Node-RED-Deployment-Type", "full");
            }

            var response = await base.SendAsync(request, cancellationToken);
            // A 401 or 403 clears the cache so the next request logs in again; this response is
            // still returned unchanged to the caller.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                _tokenService.ClearAccessToken();
            }
            return response;
        }

        private bool IsFlowsRequest(HttpRequestMessage request)
        {
            return request.RequestUri!.AbsolutePath.StartsWith("/flows");
        }
    }
}
