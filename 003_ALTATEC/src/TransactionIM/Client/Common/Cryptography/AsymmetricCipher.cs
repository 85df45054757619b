using Altatec.TransactionIM.Client.Common;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Altatec.TransactionIM.Client.Common.Cryptography
{
    /// <summary>
    /// Asymmetric ciphers
    /// </summary>
    public static class AsymmetricCipher
    {
        #region Private Fields
        private static RSAParameters _privateKey;
        private static RSAParameters _publicKey;
        #endregion

        #region Public Properties
        /// <summary>
        /// The dynamically generated public key
        /// </summary>
        public static RSAParameters PublicKey => _publicKey;
        #endregion

        /// <summary>
        /// Instantiates the <see cref="AsymmetricCipher"/> class.
        /// </summary>
        static AsymmetricCipher()
        {
            // The static constructor creates a new key pair for each process, so ciphertext made
            // for PublicKey can only be decrypted by this process, unless SetKey replaces the pair
            // first.
            using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider())
            {
                // Passing true exports the private values as well; SetKey then cuts the public
                // half from them.
                var privateKey = rsaCryptoServiceProvider.ExportParameters(true);
                // this is private key, we need to be very careful with it
                SetKey(privateKey);
            }
        }

        #region SetKey
        /// <summary>
        /// Asymmetric Ciphers use combination of public and private key, to this method we are passing in the private key and it generates a public key. The public key is then used in work with untrusted systems for encryption and decryption of message block.
        /// </summary>
        /// <param name="privateKey">The dynamically generated private key</param>
        public static void SetKey(RSAParameters privateKey)
        {
            _privateKey = privateKey;
            // Only Exponent and Modulus are copied, so PublicKey never carries the private values
            // held in _privateKey.
            _publicKey = new RSAParameters
            {
                Exponent = privateKey.Exponent,
                Modulus = privateKey.Modulus
            };
        }
        #endregion

        #region RSA Encryption/Decryption

        /// <summary>
        /// RSA encryption
        /// </summary>
        /// <param name="dataToEncrypt">The data to encrypt.</param>
        /// <param name="rsaKeyInfo">The RSA key information.</param>
        /// <returns>Encrypted data as bytes</returns>
        public static byte[] EncryptUsingRsa(byte[] dataToEncrypt, RSAParameters rsaKeyInfo)
        {
            byte[] encryptedData;
            using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider())
            {
                rsaCryptoServiceProvider.ImportParameters(rsaKeyInfo);
                // false selects PKCS#1 v1.5 padding, which DecryptUsingRsa must match. Input can
                // be at most the modulus length minus 11 bytes, e.g. 128 − 11 = 117 bytes for a
                // 1024-bit key.
                encryptedData = rsaCryptoServiceProvider.Encrypt(dataToEncrypt, false);
            }
            return encryptedData;
        }

        /// <summary>
        /// RSA decryption.
        /// </summary>
        /// <param name="dataToDecrypt">The data to decrypt.</param>
        /// <returns>Decrypted data as bytes</returns>     
        public static byte[] DecryptUsingRsa(byte[] dataToDecrypt)
        {
            byte[] plainbytes;
            using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider())
            {
                rsaCryptoServiceProvider.ImportParameters(_privateKey);
                // Only data encrypted with the current PublicKey decrypts here; after SetKey,
                // earlier ciphertext no longer matches.
                plainbytes = rsaCryptoServiceProvider.Decrypt(dataToDecrypt, false);
            }

            return plainbytes;
        }
        #endregion
    }
}
