/*
 * Reads appsettings.json from the application's base directory, registers the Node-RED client with
 * AddNodeRedClient, and resolves INodeRedApiClient from the built provider. It first prints the
 * current flow set. If a path argument is given, it sends that file's text as the new flow set and
 * prints the returned Rev. Only NodeRedApiException is caught: its details go to stderr with exit
 * code 1, and success returns 0.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Example
{
    /// <summary>
    /// Prints the flow set; given the path of a flow-set JSON file, deploys it and prints the new Rev.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // AddJsonFile without the optional flag makes Build throw if appsettings.json is
            // missing from the base directory.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();

            var services = new ServiceCollection();
            services.AddNodeRedClient(configuration);
            // The provider is disposed when Main returns, whichever path the try takes.
            using var provider = services.BuildServiceProvider();
            var client = provider.GetRequiredService<INodeRedApiClient>();

            try
            {
                Console.WriteLine(await client.GetFlows());
                if (args.Length > 0)
                {
                    // File read errors are not NodeRedApiException, so they escape the catch below
                    // and are not mapped to exit code 1.
                    var response = await client.SetFlows(File.ReadAllText(args[0]));
                    Console.WriteLine($"Rev: {response.Rev}");
                }
                return 0;
            }
            catch (NodeRedApiException ex)
            {
                Console.Error.WriteLine($"NodeRedApiException: {ex.Message}");
                Console.Error.WriteLine($"StatusCode: {ex.StatusCode}");
                Console.Error.WriteLine($"Response: {ex.Response}");
                // InnerException may be null, in which case the line ends empty.
                Console.Error.WriteLine($"Inner exception: {ex.InnerException?.Message}");
                return 1;
            }
        }
    }
}
