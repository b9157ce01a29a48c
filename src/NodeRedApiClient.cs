/*
 * Sends the flow read and deploy requests through an injected HttpClient whose base address,
 * bearer token, API headers and retries come from the DI setup. Both calls use the relative path
 * flows, so with a base address ending in a slash they reach /flows at its root. Failures surface
 * as NodeRedApiException: reads carry the server's error body, deploys carry a fixed text chosen
 * by status code.
 */
using Flurl;
using Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Model;
using Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Serialization;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient
{
    public class NodeRedApiClient : INodeRedApiClient
    {
        private readonly HttpClient _httpClient;

        public NodeRedApiClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<string> GetFlows(CancellationToken cancellationToken = default)
        {
            var pathAndQuery = new Url("flows");

            // The path resolves against the client's base address, and the token handler adds the
            // version header for this GET.
            var response = await _httpClient.GetAsync(pathAndQuery, cancellationToken);
            await EnsureSuccessStatusCode(response);
            // The body is returned unparsed, as the JSON text of the flows.
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<SetFlowsResponse> SetFlows(string jsonConfig, CancellationToken cancellationToken = default)
        {
            var pathAndQuery = new Url("flows");

            var response = await _httpClient.PostAsync(pathAndQuery, new StringContent(jsonConfig, Encoding.UTF8, "application/json"), cancellationToken);

            // The error body is not read here; each known status maps to a fixed text, e.g. 409
            // gives StatusCode Conflict and Response "Version mismatch for node-red flows".
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new NodeRedApiException(response.StatusCode, "Invalid API version");
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new NodeRedApiException(response.StatusCode, "Not authorized");
                else if (response.StatusCode == HttpStatusCode.Conflict)
                    throw new NodeRedApiException(response.StatusCode, "Version mismatch for node-red flows");
                else
                    throw new NodeRedApiException(response.StatusCode, "Api Error");
            }

            // The whole response body is kept as text in Rev without JSON parsing.
            var rev = await response.Content.ReadAsStringAsync();
            return new SetFlowsResponse
            {
                Rev = rev
            };
        }

        private async Task EnsureSuccessStatusCode(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // The server's error text becomes the exception's Response for the caller.
                var errorDetails = await response.Content.ReadAsStringAsync();
                throw new NodeRedApiException(response.StatusCode, errorDetails);
            }
        }

        private async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            try
            {
                return await response.Content.ReadAsAsync<TResponse>(new[] { new NodeRedApiFormatter() }, cancellationToken);
            }
            catch (Exception ex)
            {
                throw new NodeRedApiException("Response could not be parsed", ex);
            }
        }
    }
}
