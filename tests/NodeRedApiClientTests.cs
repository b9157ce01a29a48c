/*
 * Integration tests that build the client from an in-memory configuration, with user admin and a
 * chosen password, and talk to a live Node-RED. DeployAndReadBack deploys a flow set of comment
 * nodes, then checks that GetFlows returns the same rev and exactly those node ids in order. The
 * tests check three cases: successive deploys yield different revs, a stale rev is rejected with
 * 409 Conflict, and a wrong password fails while fetching a token with no HTTP status.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Tests
{
    /// <summary>
    /// Runs against the Node-RED that tests/run.sh starts on localhost:1880 with the user of node-red/settings.js.
    /// </summary>
    public class NodeRedApiClientTests
    {
        private static INodeRedApiClient CreateClient(string password)
        {
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["NodeRedSettings:UserName"] = "admin",
                    ["NodeRedSettings:Password"] = password
                })
                .Build();
            var services = new ServiceCollection();
            services.AddNodeRedClient(configuration);
            return services.BuildServiceProvider().GetRequiredService<INodeRedApiClient>();
        }

        private static async Task<string> DeployAndReadBack(INodeRedApiClient client, params string[] ids)
        {
            // For ids first-a and first-b this yields two nodes like
            // {"id":"first-a","type":"comment","name":"first-a"}. Ids are inserted without JSON
            // escaping, so they must not contain quotes or backslashes.
            var nodes = string.Join(",", ids.Select(id => $"{{\"id\":\"{id}\",\"type\":\"comment\",\"name\":\"{id}\"}}"));
            // The body carries no rev, unlike the stale-rev test, so the deploy is not checked
            // against the server's current revision.
            var response = await client.SetFlows($"{{\"flows\":[{nodes}]}}");

            using var flowSet = JsonDocument.Parse(await client.GetFlows());
            var rev = flowSet.RootElement.GetProperty("rev").GetString();
            // SetFlows returns Rev as JSON text holding a rev property, so it is parsed before
            // being compared with the rev that GetFlows reports.
            Assert.Equal(rev, JsonDocument.Parse(response.Rev).RootElement.GetProperty("rev").GetString());
            // Sequence equality is ordered and exact, so any node left from an earlier deploy, or
            // a reordering, fails the check.
            Assert.Equal(ids, flowSet.RootElement.GetProperty("flows").EnumerateArray().Select(node => node.GetProperty("id").GetString()));
            return rev;
        }

        [Fact]
        public async Task SetFlowsDeploysTheWholeFlowSetAndGetFlowsReadsItBack()
        {
            var client = CreateClient("nodered-admin");

            var firstRev = await DeployAndReadBack(client, "first-a", "first-b");
            var secondRev = await DeployAndReadBack(client, "second");

            Assert.NotEqual(firstRev, secondRev);
        }

        [Fact]
        public async Task SetFlowsWithAStaleRevThrowsConflict()
        {
            var client = CreateClient("nodered-admin");

            // The server's current rev differs from stale, so the deploy is refused.
            var ex = await Assert.ThrowsAsync<NodeRedApiException>(() => client.SetFlows("{\"flows\":[],\"rev\":\"stale\"}"));

            Assert.Equal(HttpStatusCode.Conflict, ex.StatusCode);
            Assert.Equal("Version mismatch for node-red flows", ex.Response);
        }

        [Fact]
        public async Task GetFlowsWithAWrongPasswordCannotRetrieveAToken()
        {
            var client = CreateClient("wrong password");

            var ex = await Assert.ThrowsAsync<NodeRedApiException>(() => client.GetFlows());

            Assert.Equal("Unable to retrieve access token", ex.Message);
            // The failure happens while getting a token, so no HTTP status is attached to the
            // exception.
            Assert.Null(ex.StatusCode);
        }
    }
}
