/*
 * Wraps another credentials service with an in-memory cache keyed by integration system and
 * third-party identifier. A lookup checks the cache first. On a miss it awaits the inner service,
 * and only when that returns a successful result carrying a value does it store the value, with an
 * absolute expiry taken from the injected clock plus the configured lifetime. Not-found and failed
 * results pass straight through uncached, so the next call queries the inner service again.
 */
using CSharpFunctionalExtensions;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using NodaTime;

namespace Ixtarex.Toolbar.Client.Integration.AccessCredentials;

public class CachingSystemAccessCredentialsDecorator : ISystemAccessCredentialsService
{
    private readonly ISystemAccessCredentialsService _inner;
    private readonly IMemoryCache _cache;

    private readonly IClock _clock;
    private readonly IOptions<SystemAccessCredentialsConfiguration> _options;
    private readonly ILogger<CachingSystemAccessCredentialsDecorator> _logger;

    public CachingSystemAccessCredentialsDecorator(
        ISystemAccessCredentialsService inner,
        IMemoryCache cache,
        IClock clock,
        IOptions<SystemAccessCredentialsConfiguration> options,
        ILogger<CachingSystemAccessCredentialsDecorator> logger)
    {
        _inner = inner;
        _cache = cache;
        _clock = clock;
        _options = options;
        _logger = logger;
    }

    /// <summary>
    /// Returns a previously stored secret/credentials from memory, or obtains it from the inner service
    /// </summary>
    public async Task<FaultableQueryResult<T>> GetSystemAccessCredentialsAsync<T>(
        IntegrationSystem integrationSystem,
        ThirdPartyContext thirdPartyContext,
        CancellationToken cancellationToken)
        where T : class
    {
        string systemIdentifier = integrationSystem.Identifier;
        string? clientId = thirdPartyContext.ThirdPartyIdentifier;
        _logger.LogDebug(
            "Cache query for matching credentials linked to clientId {ClientId} and system {SystemIdentifier}",
            clientId,
            systemIdentifier);

        string cacheKey = CreateCacheKey(integrationSystem, thirdPartyContext);

        // The key does not include T, so requests for different credential types for the same
        // system and client share one entry. The typed TryGetValue extension reports a miss when
        // the stored object is not a T, and a later success then overwrites it.
        if (_cache.TryGetValue(cacheKey, out T? valueFromCache))
        {
            _logger.LogDebug(
                "Cache hit for clientId {ClientId} and system {SystemIdentifier}, returning value from cache",
                clientId,
                systemIdentifier);

            return FaultableQueryResult<T>.Success(valueFromCache);
        }

        _logger.LogDebug(
            "Cache miss for clientId {ClientId} and system {SystemIdentifier}, querying inner {Type}",
            clientId,
            systemIdentifier,
            _inner.GetType());

        var valueFromInner = await _inner
            .GetSystemAccessCredentialsAsync<T>(integrationSystem, thirdPartyContext, cancellationToken)
            .ConfigureAwait(false);

        if (valueFromInner is { IsSuccess: true, Value.HasValue: true })
        {
            var valueToAddToCache = valueFromInner.Value.Value;
            // The expiry is absolute and comes from the injected clock rather than the system
            // clock. At 12:00 with the default ten-minute lifetime, the entry expires at 12:10
            // whether or not it is read in between.
            var expiry = _clock.GetCurrentInstant().ToDateTimeOffset().Add(_options.Value.CacheLifetime);

            _cache.Set(cacheKey, valueToAddToCache, expiry);

            _logger.LogDebug(
                "Value retrieved for clientId {ClientId} and system {SystemIdentifier}, adding to cache with expiry {Expiry}",
                clientId,
                systemIdentifier, expiry);
        }

        return valueFromInner;
    }

    internal static string CreateCacheKey(IntegrationSystem integrationSystem, ThirdPartyContext thirdPartyContext)
    {
        var systemIdentifier = integrationSystem.Identifier;
        string? clientId = thirdPartyContext.ThirdPartyIdentifier;

        // Joins the two identifiers with "::", so system "sys1" and client "c7" give "sys1::c7". A
        // null client identifier interpolates as empty, giving "sys1::".
        var cacheKey = $"{systemIdentifier}::{clientId}";

        return cacheKey;
    }
}
