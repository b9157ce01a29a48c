/*
 * Configures JSON reading with snake-case property names, so a JSON field such as access_token
 * binds to a .NET property named AccessToken.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net.Http.Formatting;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Serialization
{
    internal class NodeRedApiFormatter : JsonMediaTypeFormatter
    {
        public NodeRedApiFormatter()
        {
            SerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy()
                }
            };
        }
    }
}
