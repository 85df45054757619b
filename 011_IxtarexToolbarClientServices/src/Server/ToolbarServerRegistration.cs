using Ardalis.GuardClauses;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Polly.Extensions.Http;
using Polly.Registry;
using Ixtarex.Toolbar.Client.Services.Versioning;

namespace Ixtarex.Toolbar.Client.Services.Server;

/// <summary>
///     Handles service collection registration for the server communication services and options, so as to centralise the
///     registration of services
/// </summary>
public static class ToolbarServerRegistration
{
    /// <summary>
    ///     Register the server communication service and associated services / options with the Dependency Injection
    ///     <see cref="IServiceCollection" />
    /// </summary>
    /// <param name="services">The existing service collection to register with (must not be null)</param>
    /// <returns>The amended service collection</returns>
    public static IServiceCollection AddToolbarServer(this IServiceCollection services)
    {
        // Throws ArgumentNullException when services is null, before anything is registered.
        Guard.Against.Null(services);

        // The version services are registered here because the delegating handler added below
        // depends on them.
        services.AddApplicationVersionServices();

        // Server communication service
        services.AddSingleton<IServerCommunications, ServerCommunications>();

        // Options that it uses
        services.AddOptions<ServerConfiguration>().BindConfiguration(ServerConfiguration.ConfigurationKey);
        // Cache options bind independently; a missing section leaves the defaults in place instead
        // of failing.
        services.AddOptions<ServerCacheConfiguration>().BindConfiguration(ServerCacheConfiguration.ConfigurationKey);

        // Caching services
        services.AddMemoryCache();

        // Add custom HTTP message handler that will be used for our named "server communication" HTTP client
        services.AddTransient<ApplicationVersionHttpDelegatingHandler>();

        // Server communications retry policy - will be consumed by named "server communication" HTTP client below
        services.AddPolicyRegistry((sp, registry) =>
        {
            // Read configuration options
            var options = sp.GetRequiredService<IOptions<ServerConfiguration>>();

            // Create retry policy with capped exponential back-off (with added jitter) for transient HTTP errors 
            var delay = Backoff.DecorrelatedJitterBackoffV2(options.Value.RetryDelay, options.Value.RetryCount);
            // Only transient HTTP errors (5xx, 408, HttpRequestException) are retried; other 4xx
            // responses return at once. With RetryCount 4 that allows up to five attempts, with
            // delays jittered around the median RetryDelay and rising roughly exponentially.
            var retryPolicy = HttpPolicyExtensions
                .HandleTransientHttpError()
                .WaitAndRetryAsync(delay);

            // This key must match the name passed to AddPolicyHandlerFromRegistry below, or client
            // creation fails at runtime.
            registry.Add("ServerCommunicationsRetryPolicy", retryPolicy);
        });

        // HTTP client for communicating with our central server
        services.AddHttpClient(Options.DefaultName, (sp, client) =>
        {
            // Read configuration options
            var options = sp.GetRequiredService<IOptions<ServerConfiguration>>();
            // Relative paths such as "legal/eula" resolve against this address, so BaseUrl should
            // end with a slash to keep any path segment it carries.
            client.BaseAddress = options.Value.BaseUrl;
            // HttpClient.Timeout covers the whole send, including every retry and back-off delay,
            // because the policy handler sits inside the client. Four retries at 2 seconds can
            // therefore use most of the 15 second budget.
            client.Timeout = options.Value.Timeout;
        })
        .AddHttpMessageHandler<ApplicationVersionHttpDelegatingHandler>()
        .AddPolicyHandlerFromRegistry("ServerCommunicationsRetryPolicy");

        return services;
    }
}
