/*
 * Settable holder pairing an RSA public key with a boolean override flag.
 */
using System.Security.Cryptography;

namespace TransactionIM.TestHarness.Models
{
    public class SubscribeInfo
    {
        public RSAParameters PublicKey { get; set; }

        public bool IsOverridePublicKeyOnSubscribe { get; set; }
    }
}
