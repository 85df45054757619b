using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for subscription requests
    /// </summary>
    [Serializable]
    public class TransactionIMSubscriptionRequest : TransactionIMRequest
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the encrypted symmetric key. This is the symmetric key encrypted with the Public key of the Transaction section of the Altatec Web process
        /// </summary>
        /// <value>The symmetric key.</value>
        public byte[] EncryptedSymmetricKey;

        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionIMSubscriptionRequest"/> class.
        /// </summary>
        public TransactionIMSubscriptionRequest()
            : base(MessageType.Subscribe)
        {
        }
        #endregion
    }
}
