/*
 * Holds one per-client symmetric key. The constructor makes a new key and keeps a copy of it
 * encrypted with the given RSA parameters, to be sent with requests. Encrypt and Decrypt apply
 * Triple DES with the plain key.
 */
using Ardalis.GuardClauses;
using ALTATEC.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Cryptography;
using System.Security.Cryptography;

namespace ALTATEC.Integration.NamedPipes.Client
{
    public class PipeClientKey
    {
        internal byte[] EncryptedSymmetricKey { get; init; }
        private readonly byte[] _symmetricKey;

        internal PipeClientKey(RSAParameters token)
        {
            var encodedKey = CryptoHelper.GetSymmetricKeyToken(CryptoHelper.GenerateNewSymmetricKey());
            _symmetricKey = CryptoHelper.GetSymmetricKeyFromToken(encodedKey);
            EncryptedSymmetricKey = AsymmetricCipher.EncryptUsingRsa(_symmetricKey, token);
        }
        
        /// <summary>
        /// Decrypts to text and then reads that text as XML into T, so the plaintext must be a
        /// serialized T.
        /// </summary>
        public T Decrypt<T>(byte[] encryptedMessage) where T: class =>
            XmlHelper.Deserialize<T>(Decrypt(encryptedMessage));

        public string Decrypt(byte[] encryptedMessage) =>
            SymmetricCipher.DecryptUsingTripleDes(encryptedMessage, _symmetricKey);

        public byte[] Encrypt<T>(T message) where T : class =>
            SymmetricCipher.EncryptUsingTripleDes(message, _symmetricKey);
    }
}
