using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for requests
    /// </summary>
    [Serializable]
    public abstract class TransactionIMRequest : TransactionIMBaseRequest
    {
        #region Properties

        /// <summary>
        /// Gets or sets the encrypted data. This is the object that will transport the encrypted transaction message between client and server
        /// </summary>
        /// <value>The encrypted request as bytes.</value>
        public byte[] EncryptedData;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMRequest"/> class.
        /// </summary>
        protected TransactionIMRequest()
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMRequest"/> class.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        protected TransactionIMRequest(MessageType messageType)
            : base(messageType)
        {
        }
        #endregion
    }
}
