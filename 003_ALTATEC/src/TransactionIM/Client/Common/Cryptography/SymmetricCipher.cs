/*
 * Encrypts text, or an object first turned into XML, with Triple DES under a caller-supplied
 * 24-byte key, and decrypts such bytes back into a UTF-8 string. Both directions use ECB mode with
 * PKCS7 padding, and these settings must match for decryption to succeed. Decryption returns the
 * XML text rather than an object, so a caller who encrypted through EncryptUsingTripleDes<T> must
 * parse the returned string itself.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using ALTATEC.TransactionIM.Client.Common;

namespace Altatec.TransactionIM.Client.Common.Cryptography
{
    /// <summary>
    /// Creats SymmetricCipher object for use providing encryption and decryption of the data
    /// </summary>
    public static class SymmetricCipher
    {
        /// <summary>
        /// 24 bytes is three 8-byte DES keys; every method checks this length before touching the
        /// provider.
        /// </summary>
        public const int SymmetricKeyLength = 24;

        #region Public
        /// <summary>
        /// Decrypts the using triple des.
        /// </summary>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <param name="key">The key.</param>        
        public static string DecryptUsingTripleDes(byte[] encryptedData, byte[] key)
        {
            if (encryptedData == null || encryptedData.Length == 0) throw new ArgumentNullException(nameof(encryptedData));
            if (key == null || key.Length == 0) throw new ArgumentNullException(nameof(key));
            // A 16-byte key passes the checks above but is rejected here, even though Triple DES
            // itself would accept that size.
            if (key.Length != SymmetricKeyLength) throw new ArgumentException(string.Format(@"Symmetric key must be of size {0}", SymmetricKeyLength));

            var utf8Encoding = new UTF8Encoding();
            using (var provider = new TripleDESCryptoServiceProvider())
            {
                provider.Key = key;
                provider.Mode = CipherMode.ECB;
                // These settings mirror the encrypting method; bytes made under another key or
                // padding usually fail the PKCS7 check in TransformFinalBlock with a
                // CryptographicException.
                provider.Padding = PaddingMode.PKCS7;

                var transform = provider.CreateDecryptor();
                var decryptedBytes = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);

                // UTF-8 matches how EncryptUsingTripleDesFromString turned the text into bytes.
                return utf8Encoding.GetString(decryptedBytes);
            }
        }

        /// <summary>
        /// Encrypts the using triple des.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value">The object.</param>
        /// <param name="key">The key.</param>         
        /// <returns>Encrypted bytes</returns>
        public static byte[] EncryptUsingTripleDes<T>(T value, byte[] key) where T : class
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // The XML string then gets the same key checks and encryption as direct string input.
            var xml = XmlHelper.ToXml(value);
            return EncryptUsingTripleDesFromString(xml, key);
        }

        /// <summary>
        /// Encrypts the using triple des from string.
        /// </summary>
        /// <param name="inputValue">The inputValue.</param>
        /// <param name="key">The key.</param>        
        /// <returns>Encrypted bytes</returns>
        public static byte[] EncryptUsingTripleDesFromString(string inputValue, byte[] key)
        {
            // An empty string is refused like null, so there is always at least one byte to
            // encrypt.
            if (string.IsNullOrEmpty(inputValue)) throw new ArgumentNullException(nameof(inputValue));
            if (key == null || key.Length == 0) throw new ArgumentNullException(nameof(key));
            if (key.Length != SymmetricKeyLength) throw new ArgumentException(string.Format(@"Symmetric key must be of size {0}", SymmetricKeyLength));

            var utf8Encoding = new UTF8Encoding();

            var bytes = utf8Encoding.GetBytes(inputValue);
            byte[] cipheredBytes;

            using (var tripleDesCryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                tripleDesCryptoServiceProvider.Key = key;
                tripleDesCryptoServiceProvider.Mode = CipherMode.ECB;
                tripleDesCryptoServiceProvider.Padding = PaddingMode.PKCS7;

                var iCryptoTransform = tripleDesCryptoServiceProvider.CreateEncryptor();
                // PKCS7 always adds padding up to the 8-byte block size: 5 input bytes give 8
                // ciphertext bytes, and 8 input bytes give 16.
                cipheredBytes = iCryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length);
                tripleDesCryptoServiceProvider.Clear();
            }

            return cipheredBytes;
        }
        #endregion
    }
}
