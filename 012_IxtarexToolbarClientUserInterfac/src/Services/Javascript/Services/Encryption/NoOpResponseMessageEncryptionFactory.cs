/*
 * Keeps the base factory's caching and its expiry check, but hands out NoOpEncryption. Replies for
 * every connection therefore go out as plain JSON, and the request's key is never read.
 */
#region

using Microsoft.Extensions.Caching.Memory;
using NodaTime;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Encryption;

internal class NoOpResponseMessageEncryptionFactory : ResponseMessageEncryptionFactory {
    public NoOpResponseMessageEncryptionFactory(IMemoryCache cache, IClock clock)
        : base(cache, clock) { }

    protected override IEncryptMessagesFromToolbar CreateEncryptionImplementation(ApiConnectionRequest request) {
        return new NoOpEncryption();
    }
}
