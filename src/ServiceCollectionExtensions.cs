/*
 * Registers the Node-RED client, its credentials and its token handling in dependency injection.
 * Two HTTP clients share one base address: a named one used only for login and a typed one for the
 * API that passes through the token handler. Both get the same retry policy.
 */
using Rentenia.EdgeConnector.Infrastructure.NodeRedClient.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;
using System;
using System.Net.Http;

namespace Rentenia.EdgeConnector.Infrastructure.NodeRedClient
{
    public static class ServiceCollectionExtensions
    {
        public static void AddNodeRedClient(
            this IServiceCollection services,
            IConfiguration configuration
        )
        {
            var sectionNodeRedSettings = configuration.GetSection("NodeRedSettings");

            #region Options
            // Credentials bind from the NodeRedSettings configuration section.
            services.Configure<NodeRedApiOptions>(sectionNodeRedSettings);
            #endregion

            #region static Token Client
            services.AddSingleton<NodeRedApiTokenService>();
            services.AddTransient<NodeRedApiTokenHandler>();
            var tokenClientBuilder = services.AddHttpClient("NodeRedApiTokenClient").ConfigureHttpClient(httpClient =>
            {
                httpClient.BaseAddress = new Uri("http://localhost:1880/");
            });
            AddRetryPolicy(tokenClientBuilder);
            #endregion //static Token Client

            #region API Client

            var apiClientBuilder = services.AddHttpClient<INodeRedApiClient, NodeRedApiClient>().ConfigureHttpClient(httpClient =>
            {
                httpClient.BaseAddress = new Uri("http://localhost:1880/");
            }).AddHttpMessageHandler<NodeRedApiTokenHandler>();
            // The token handler is added before the retry policy, so it wraps it and retries
            // resend the same token and headers.
            AddRetryPolicy(apiClientBuilder);
            #endregion //API Client

            #region Login Transient Client

            services.AddOptions<NodeRedApiOptions>();

            #endregion //Login Transient Client
        }

        private static void AddRetryPolicy(IHttpClientBuilder clientBuilder)
        {
            // Transient errors (network failures, 5xx and 408) are retried up to 5 times, 2
            // seconds apart, so one call can make 6 attempts with about 10 seconds of waiting; a
            // 401 is not retried.
            clientBuilder.AddTransientHttpErrorPolicy(builder => builder.WaitAndRetryAsync(5, _ => TimeSpan.FromSeconds(2)));
        }
    }
}
