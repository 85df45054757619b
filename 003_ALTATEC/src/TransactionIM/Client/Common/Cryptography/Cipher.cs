using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Altatec.TransactionIM.Client.Common.Cryptography
{
    /// <summary>
    /// Encryption ciphers
    /// </summary>
    public static class Cipher
    {
        #region Private Fields
        /// <summary>
        /// Static initializers run in textual order, so this field must stay above _privateKey and
        /// PublicKey, which read from it. Moved below them, it would still be null when they run.
        /// </summary>
        private static readonly RSACryptoServiceProvider _rsaCryptoServiceProvider = new RSACryptoServiceProvider();
        private static readonly RSAParameters _privateKey = _rsaCryptoServiceProvider.ExportParameters(true);
        #endregion

        #region Public Fields
        /// <summary>
        /// Passing false exports only Exponent and Modulus. The pair lives only as long as the
        /// process.
        /// </summary>
        public static readonly RSAParameters PublicKey = _rsaCryptoServiceProvider.ExportParameters(false);
        /// <summary>
        /// 24 bytes is a 192-bit three-key TripleDES key, the same length as
        /// SymmetricCipher.SymmetricKeyLength.
        /// </summary>
        public static readonly int SymmetricKeyLength = 24;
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
                // false selects PKCS#1 v1.5 padding, which DecryptUsingRsa must match on the other
                // side.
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
                plainbytes = rsaCryptoServiceProvider.Decrypt(dataToDecrypt, false);
            }

            return plainbytes;
        }
        #endregion

        #region Triple Des

        /// <summary>
        /// Decrypts using triple des.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static T DecryptUsingTripleDes<T>(byte[] encryptedData, byte[] key)
        {
            // An empty array is also reported as ArgumentNullException. The key is not checked
            // here; the provider's Key setter rejects a bad one.
            if (encryptedData == null || encryptedData.Length == 0)
            {
                throw new ArgumentNullException(nameof(encryptedData));
            }

            byte[] decryptedBytes;
            using (var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                tripleDesCryptoServiceProvider.Key = key;
                // Mode and padding are not stored in the ciphertext, so they must match
                // EncryptUsingTripleDes exactly.
                tripleDesCryptoServiceProvider.Mode = CipherMode.ECB;
                tripleDesCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                var iCryptoTransform = tripleDesCryptoServiceProvider.CreateDecryptor();
                decryptedBytes = iCryptoTransform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            }
            // The plaintext is BinaryFormatter output, so T must be the serialized object's type
            // or a base of it, or the cast throws InvalidCastException.
            return BytesToObject<T>(decryptedBytes);
        }

        /// <summary>
        /// Serializes the specified input to bytes and then encrypts them using TripleDes and outputs them as bytes
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="key">The key.</param>
        /// <returns>Encrypted object as bytes</returns>
        public static byte[] EncryptUsingTripleDes(object value, byte[] key)
        {
            // A null value throws here, before the key is used; the value's type must be marked
            // [Serializable].
            var objectAsBytes = ObjectToBytes(value);

            byte[] cipheredBytes;
            using (var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                tripleDesCryptoServiceProvider.Key = key;
                tripleDesCryptoServiceProvider.Mode = CipherMode.ECB;
                tripleDesCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                var iCryptoTransform = tripleDesCryptoServiceProvider.CreateEncryptor();
                // PKCS7 always adds 1 to 8 bytes up to the 8-byte block size, e.g. 20 bytes become
                // 24 and 24 become 32.
                cipheredBytes = iCryptoTransform.TransformFinalBlock(objectAsBytes, 0, objectAsBytes.Length);
                tripleDesCryptoServiceProvider.Clear();
            }
            return cipheredBytes;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Objects to bytes.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        /// <returns>Object as bytes</returns>
        private static byte[] ObjectToBytes<T>(T obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            byte[] bytes;
            using (var memoryStream = new MemoryStream())
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, obj);
                bytes = memoryStream.ToArray();
            }
            return bytes;
        }

        /// <summary>
        /// Attempts to convert bytes to an object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arrBytes">The arr bytes.</param>
        /// <returns>An object of type T</returns>
        private static T BytesToObject<T>(byte[] arrBytes)
        {
            T obj;
            using (var memoryStream = new MemoryStream())
            {
                var binaryFormatter = new BinaryFormatter();
                // Deserialize reads from the current position, so the stream is rewound after
                // writing; without the Seek it would start at the end.
                memoryStream.Write(arrBytes, 0, arrBytes.Length);
                memoryStream.Seek(0, SeekOrigin.Begin);
                obj = (T)binaryFormatter.Deserialize(memoryStream);
            }
            return obj;
        }
        #endregion
    }
}
