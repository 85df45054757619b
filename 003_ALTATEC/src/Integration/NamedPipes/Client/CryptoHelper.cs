/*
 * Converts RSA public keys and TripleDES keys to and from text. RSA parameters become one hex
 * string, the exponent followed by the modulus. Symmetric keys become Base64 tokens, which are
 * decoded again before encrypting. The hex helpers carry both RSA conversions, so the fixed
 * lengths in GetPublicKey must match the keys passed to GetPublicKeyString.
 */
using System.Security.Cryptography;
using System.Text;
using Altatec.TransactionIM.Client.Common.Cryptography;

namespace ALTATEC.Integration.NamedPipes.Client
{
    public static class CryptoHelper
    {
        #region Asymmetric cryptography

        // Reference http://stackoverflow.com/questions/18386639/c-sharp-convert-an-array-of-hex-numbers-to-string
        public static string GetStringFromArray(byte[] array)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
            {
                // Each byte is written as uppercase hex without padding, so 0x0A gives "A", which
                // is padded below to "0A"; every byte therefore ends up as exactly two characters,
                // and GetArrayFromString relies on that.
                string hexValue = string.Format("{0:X}", array[i]);
                if (hexValue.Length == 1)
                {
                    hexValue = "0" + hexValue;
                }
                sb.Append(hexValue);
            }
            return sb.ToString();
        }

        public static byte[] GetArrayFromString(string str, int offset, int length)
        {
            byte[] result = new byte[length];
            for (var i = 0; i < length; i++)
            {
                // Byte i is read from the two characters starting at offset + 2i, so offset counts
                // characters, not bytes; a string that is too short makes Substring throw, and
                // non-hex characters make Parse throw.
                result[i] = byte.Parse(str.Substring(offset + i*2, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return result;
        }

        public static string GetPublicKeyString(RSAParameters publicKey)
        {
            var exponent = GetStringFromArray(publicKey.Exponent);
            var modulus = GetStringFromArray(publicKey.Modulus);
            return exponent + modulus;
        }

        public static RSAParameters GetPublicKey(string key)
        {
            // Assumes a 3-byte exponent followed by a 128-byte modulus, 262 hex characters in all;
            // a key string built from other sizes is misread or throws.
            var publicKey = new RSAParameters
            {
                Exponent = GetArrayFromString(key, 0, 3), // 6 hex chars (3 bytes)
                Modulus = GetArrayFromString(key, 6, 128) // 256 hex chars (128 bytes)
            };
            return publicKey;
        }

        public static RSAParameters GenerateNewPublicKey()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // Passing false exports only the exponent and modulus of the newly generated pair; the
            // private part is not returned.
            var publicKey = rsa.ExportParameters(false);
            return publicKey;
        }

        #endregion

        #region Symmetric key cryptography

        public static byte[] GenerateNewSymmetricKey()
        {
            // Reading Key on a new provider yields a freshly generated random key.
            var tdes = new TripleDESCryptoServiceProvider();
            return tdes.Key;
        }

        public static string GetSymmetricKeyToken(byte[] symmetricKey)
        {
            return Convert.ToBase64String(symmetricKey);
        }

        public static byte[] GetSymmetricKeyFromToken(string symmetricToken)
        {
            if (string.IsNullOrEmpty(symmetricToken))
                throw new ArgumentNullException(nameof(symmetricToken));
            return Convert.FromBase64String(symmetricToken);
        }

        public static string EncryptWithSymmetricKeyToken(string inputValue, string symmetricToken)
        {
            var symmetricKey = GetSymmetricKeyFromToken(symmetricToken);
            byte[] encryptedValueBytes = SymmetricCipher.EncryptUsingTripleDesFromString(inputValue, symmetricKey);
            return Convert.ToBase64String(encryptedValueBytes);
        }

        #endregion
    }
}
