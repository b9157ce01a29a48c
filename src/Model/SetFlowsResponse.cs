/*
 * Carries the text returned by a flow deployment as Rev.
 */
namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Model
{
    public class SetFlowsResponse
    {
        public string Rev { set; get; }
    }
}
