/*
 * Reads and replaces the Node-RED flow configuration over HTTP, with the flows as raw JSON text
 * and cancellation passed through.
 */
using Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Model;
using System.Threading;
using System.Threading.Tasks;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient
{
    public interface INodeRedApiClient
    {
        Task<string> GetFlows(CancellationToken cancellationToken = default);
        Task<SetFlowsResponse> SetFlows(string jsonConfig, CancellationToken cancellationToken = default);
    }
}
