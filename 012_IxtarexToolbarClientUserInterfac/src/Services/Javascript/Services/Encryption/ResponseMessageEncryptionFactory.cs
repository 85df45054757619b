/*
 * Keeps one reply encryptor per connection in a memory cache, keyed by connection id. Create must
 * run first, on the connection request; it stores the encryptor until the given expiry. Later
 * requests on the same connection fetch it with Get. Subclasses choose the encryptor by overriding
 * CreateEncryptionImplementation.
 */
#region

using System;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Caching.Memory;
using NodaTime;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Encryption;

internal class ResponseMessageEncryptionFactory {
    private IMemoryCache _cache;
    private IClock _clock;

    private const string CacheKeyFormat = "ResponseMessageEncryptionFactory_{0}";

    public ResponseMessageEncryptionFactory(IMemoryCache cache, IClock clock) {
        _cache = cache;
        _clock = clock;
    }

    public IEncryptMessagesFromToolbar Create(ApiConnectionRequest request, DateTimeOffset expiry) {
        ArgumentNullException.ThrowIfNull(request);

        // The expiry must be strictly later than the clock's current time. An expiry at or before
        // now throws before anything is cached.
        if (expiry <= _clock.GetCurrentInstant().ToDateTimeOffset()) {
            throw new ArgumentException("Expiry must be in the future.", nameof(expiry));
        }

        var implementation = CreateEncryptionImplementation(request);

        var cacheKey = string.Format(CacheKeyFormat, request.ConnectionId);

        // A second Create with the same connection id replaces the earlier entry and its expiry.
        _cache.Set(cacheKey, implementation, expiry);

        return implementation;
    }

    public Maybe<IEncryptMessagesFromToolbar> Get(ApiRequestMessageBase request) {
        ArgumentNullException.ThrowIfNull(request);

        var cacheKey = string.Format(CacheKeyFormat, request.ConnectionId);

        var found = _cache.TryGetValue<IEncryptMessagesFromToolbar>(cacheKey, out var encryption);

        // Returns None once the entry has expired, for an unknown connection id, or when a null
        // was stored.
        if (found is false || encryption is null) {
            return Maybe.None;
        }

        return Maybe.From(encryption);
    }

    /// <summary>
    /// Default choice: AES-256-GCM using the key sent in the connection request. That key must
    /// decode from base64 to 32 bytes, or this throws.
    /// </summary>
    protected virtual IEncryptMessagesFromToolbar CreateEncryptionImplementation(ApiConnectionRequest request) {
        return new Aes256GcmEncryption(request.EncryptionKey);
    }
}
