using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for requests
    /// </summary>
    [Serializable]
    public class TransactionIMProcessRequest : TransactionIMRequest
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the subscriber identifier.
        /// </summary>
        /// <value>The subscriber identifier.</value>
        public Guid SubscriberIdentifier { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMProcessRequest"/> class.
        /// </summary>
        public TransactionIMProcessRequest() { }

        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMProcessRequest"/> class.
        /// </summary>
        /// <param name="messageType">Message type</param>
        public TransactionIMProcessRequest(MessageType messageType)
            : base(messageType)
        {
        }
        #endregion
    }
}
