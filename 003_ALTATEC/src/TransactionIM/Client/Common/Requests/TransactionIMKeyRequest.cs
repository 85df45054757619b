using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for public key requests
    /// </summary>
    [Serializable]
    public class TransactionIMKeyRequest : TransactionIMBaseRequest
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMKeyRequest"/> class.
        /// </summary>
        public TransactionIMKeyRequest()
            : base(MessageType.GetPublicKey)
        {
        }
    }
}
