/*
 * Returns each reply as its plain JSON. It has the same interface as the AES-GCM encryptor, so
 * callers can use either without change.
 */
#region

using System;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Encryption;

internal class NoOpEncryption : IEncryptMessagesFromToolbar {
    public string Encrypt(ApiResponseMessageBase message) {
        ArgumentNullException.ThrowIfNull(message);

        return message.ToJson();
    }
}
