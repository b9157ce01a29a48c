/*
 * Holds the access token read from the token endpoint's JSON reply.
 */
namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Security
{
    internal class NodeRedApiToken
    {
        public string AccessToken { get; set; }
    }
}
