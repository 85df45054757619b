/*
 * Gathers API access tokens for a user from every registered token creator and writes them onto
 * outgoing HTTP requests as headers. EnrichHttpRequestMessageAsync builds on GetAccessTokensAsync,
 * so overriding the virtual method also changes which headers get added.
 */
#nullable enable
using Ardalis.GuardClauses;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Authentication;

public class ApiAccessTokenProvider
{
    private readonly ILogger<ApiAccessTokenProvider> _logger;
    private readonly List<ICreateApiAccessTokens> _providers;

    public ApiAccessTokenProvider(
        IEnumerable<ICreateApiAccessTokens> providers,
        ILogger<ApiAccessTokenProvider> logger)
    {
        ArgumentNullException.ThrowIfNull(providers);
        ArgumentNullException.ThrowIfNull(logger);

        // The providers are copied once, so they are enumerated at construction and queried in the
        // same order on every call.
        _providers = providers.ToList();
        _logger = logger;
    }

    public virtual Task<List<ApiAccessToken>> GetAccessTokensAsync(
        ToolbarUserPrincipal currentUser,
        CancellationToken cancellationToken)
    {
        // The user is checked before the async local function starts, so a null user throws at
        // once rather than inside the returned task.
        Guard.Against.Null(currentUser);

        return CollectAccessTokensAsync();

        async Task<List<ApiAccessToken>> CollectAccessTokensAsync()
        {
            var result = new List<ApiAccessToken>();

            foreach (var provider in _providers)
            {
                // Providers are awaited one after another. An exception from one ends the loop and
                // faults the task, and a provider that returns no value is skipped.
                var token = await provider.CreateAccessTokenAsync(currentUser, cancellationToken)
                            .ConfigureAwait(false);

                if (token.HasValue)
                {
                    result.Add(token.Value);
                }
            }

            return result;
        }
    }

    public Task EnrichHttpRequestMessageAsync(
        ToolbarUserPrincipal currentUser,
        HttpRequestMessage requestMessage,
        CancellationToken cancellationToken)
    {
        Guard.Against.Null(currentUser);
        Guard.Against.Null(requestMessage);

        return AddAccessTokenHeadersAsync();

        async Task<List<ApiAccessToken>> AddAccessTokenHeadersAsync()
        {
            var apiAccessTokens = await GetAccessTokensAsync(currentUser, cancellationToken)
                .ConfigureAwait(false);

            foreach (var accessToken in apiAccessTokens)
            {
                requestMessage
                    .Headers
                    .TryAddWithoutValidation(accessToken.Key.Value, accessToken.Value.Value);
            }

            return apiAccessTokens;
        }
    }
}
