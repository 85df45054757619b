using System;

namespace Altatec.TransactionIM.Client.Common.Responses
{
    /// <summary>
    /// Container for responses from the server
    /// </summary>
    [Serializable]
    public class TransactionIMResponse : TransactionIMBaseResponse
    {
        #region Properties

        /// <summary>
        /// Gets or sets the subscriber identifier.
        /// </summary>
        /// <value>The subscriber identifier.</value>
        public Guid SubscriberIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the encrypted data.
        /// </summary>
        /// <value>The encrypted data.</value>
        public byte[] EncryptedData;

        #endregion

        #region Constructors
        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMResponse"/> class.
        /// </summary>
        public TransactionIMResponse() { }

        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMResponse"/> class.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        public TransactionIMResponse(MessageType messageType)
            : base(messageType)
        {

        }
        #endregion

        #region Factory Methods
        /// <summary>
        /// Creates a new success response.
        /// </summary>
        /// <param name="subscriberIdentifier">The guid.</param>
        /// <param name="encryptedData">The encrypted data.</param>
        /// <param name="messageType">MessageType</param>
        /// <param name="interactionId">The interaction id.</param>
        /// <returns>A new <see cref="TransactionIMResponse"/></returns>
        public static TransactionIMResponse GetSuccessResponse(Guid subscriberIdentifier, byte[] encryptedData,
            MessageType messageType, Guid interactionId)
        {
            // messageType goes through the constructor, and the other values are set afterwards,
            // so interactionId overrides any value the constructor gives. EncryptedData keeps the
            // caller's array reference, so later changes to that array show in the response.
            return new TransactionIMResponse(messageType) { SubscriberIdentifier = subscriberIdentifier, EventCode = (int)TransactionIMEvent.Success, EventDescription = EnumHelper.GetDescription(TransactionIMEvent.Success), EncryptedData = encryptedData, InteractionId = interactionId };
        }
        #endregion
    }
}
