using System;
using System.Xml.Serialization;
// ReSharper disable RedundantDefaultMemberInitializer

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for subscription requests
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TransactionIMSubscriptionRequest))]
    [XmlInclude(typeof(TransactionIMProcessRequest))]
    [XmlInclude(typeof(TransactionIMKeyRequest))]
    public abstract class TransactionIMBaseRequest
    {
        #region Properties
        /// <summary>
        /// Gets or sets the message type.
        /// </summary>
        public MessageType MessageType { get; set; }

        /// <summary>
        /// Gets or sets the interaction id.
        /// </summary>
        /// <value>The interaction id.</value>
        public Guid InteractionId { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMBaseRequest"/> class.
        /// </summary>
        protected TransactionIMBaseRequest()
        {
            // Each request gets a fresh id. A deserializer using the parameterless path gets one
            // too, then overwrites it with the stored value.
            InteractionId = Guid.NewGuid();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMBaseRequest"/> class.
        /// </summary>
        protected TransactionIMBaseRequest(MessageType messageType)
            : this()
        {
            // Chaining to this() means both constructors set InteractionId; this one also sets
            // MessageType.
            MessageType = messageType;
        }
        #endregion
    }
}
