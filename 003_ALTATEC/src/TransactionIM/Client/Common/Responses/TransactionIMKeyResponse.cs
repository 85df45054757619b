using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Responses
{
    /// <summary>
    /// Container for public key response from the Altatec Web
    /// </summary>
    [Serializable]
    public class TransactionIMKeyResponse : TransactionIMBaseResponse
    {
        #region Properties

        /// <summary>
        /// Gets or sets the public key.
        /// </summary>
        /// <value>The public key.</value>
        public RSAParameters PublicKey { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Instantiates a new instance of the <see cref="TransactionIMKeyResponse"/> class.
        /// </summary>
        public TransactionIMKeyResponse()
            : base(MessageType.GetPublicKey)
        {
        }
        #endregion

        #region Factory Methods
        /// <summary>
        /// Creates a new success response.
        /// </summary>
        /// <param name="publicKey">The public key.</param>
        /// <param name="interactionId">The interaction id.</param>
        /// <returns>A new <see cref="TransactionIMKeyResponse"/></returns>
        public static TransactionIMKeyResponse GetSuccessResponse(RSAParameters publicKey, Guid interactionId)
        {
            // EventCode holds the enum as int, so Success gives 0. EventDescription is the
            // Description text, "Success". interactionId is set after construction, so it replaces
            // any value the base constructor assigns.
            return new TransactionIMKeyResponse { PublicKey = publicKey, EventCode = (int)TransactionIMEvent.Success, EventDescription = EnumHelper.GetDescription(TransactionIMEvent.Success), InteractionId = interactionId };
        }
        #endregion
    }
}
