/*
 * Holds the login credentials used to request an access token.
 */
namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient
{
    public class NodeRedApiOptions
    {
        public required string UserName { get; set; }
        public required string Password { get; set; }
    }
}
