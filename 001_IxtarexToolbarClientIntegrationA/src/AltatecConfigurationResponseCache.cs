/*
 * Keeps at most one configuration response in the injected memory cache under the fixed CacheKey,
 * so each Add replaces the previous entry; Get returns the stored response, or null once the entry
 * has expired or after Clear has removed it.
 */
using Microsoft.Extensions.Caching.Memory;
using NodaTime;
using Ixtarex.Toolbar.Client.Web.Models.Altatec;
using System;

namespace Ixtarex.Toolbar.Client.Integration.Altatec
{
    /// <summary>
    /// Simple cache that holds the latest ALTATEC Configuration response
    /// under a single fixed key until its cache lifetime expires.
    /// </summary>
    public class AltatecConfigurationResponseCache : IDisposable
    {
        internal const string CacheKey = nameof(AltatecConfigurationResponseCache) + "_CacheKey";

        private readonly IClock _clock;
        private readonly IMemoryCache _cache;

        public AltatecConfigurationResponseCache(IClock clock, IMemoryCache cache)
        {
            _clock = clock;
            _cache = cache;
        }

        public void Dispose()
        {
            _cache.Dispose();
            GC.SuppressFinalize(this);
        }

        internal void Add(AltatecConfigurationResponse value)
        {
            // Expiry is absolute: the injected clock's current instant plus the response's own
            // CacheLifetime, so at 12:00:00 with a five-minute lifetime the entry lapses at
            // 12:05:00.
            var expirationDate = _clock.GetCurrentInstant().ToDateTimeOffset().Add(value.CacheLifetime);
            _cache.Set(CacheKey, value, expirationDate);
        }

        internal AltatecConfigurationResponse Get()
        {
            return _cache.Get<AltatecConfigurationResponse>(CacheKey);
        }

        internal void Clear()
        {
            _cache.Remove(CacheKey);
        }
    }
}
