/*
 * Keeps at most one partner session in a memory cache under one fixed key, expiring it after the
 * configured lifetime. It hands the session back only to a caller whose third-party context
 * matches the stored one.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi
{
    public class AltatecSessionCache : IDisposable
    {
        internal const string CacheKey = $"AltatecSession_{nameof(CacheKey)}";

        private readonly IMemoryCache cache;
        private readonly IOptions<SystemAccessCredentialsConfiguration> configuration;

        public AltatecSessionCache(IMemoryCache cache, IOptions<SystemAccessCredentialsConfiguration> configuration)
        {
            this.cache = cache;
            this.configuration = configuration;
        }

        public void Dispose()
        {
            this.cache.Dispose();
            GC.SuppressFinalize(this);
        }

        internal void Add(AltatecSession session)
        {
            // Removing the entry first means a new session replaces the old one along with its
            // expiry.
            this.Clear();

            var expires = DateTimeOffset.UtcNow.Add(this.configuration.Value.CacheLifetime);

            this.cache.Set(CacheKey, session, expires);
        }

        internal void Clear()
        {
            this.cache.Remove(CacheKey);
        }

        internal Maybe<AltatecSession> GetSession(Client.ThirdPartyContext thirdPartyContext)
        {
            var session = this.cache.Get<AltatecSession>(CacheKey);
            // A session stored for a different context is treated as absent and yields None.
            return thirdPartyContext.Equals(session?.Context) ? session : Maybe<AltatecSession>.None;
        }
    }
}
