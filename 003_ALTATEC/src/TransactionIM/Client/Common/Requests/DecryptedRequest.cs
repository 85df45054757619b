using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Decrypted Request
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SubscriptionRequest))]
    [XmlInclude(typeof(SwapModuleRequest))]
    [XmlInclude(typeof(SwapPatientRequest))]
    [XmlInclude(typeof(UnsubscribeRequest))]
    [XmlInclude(typeof(DeleteRequest))]
    public abstract class DecryptedRequest
    {
        /// <summary>
        /// Gets or sets the user log on details.
        /// </summary>
        /// <value>The user log on details.</value>
        public UserLogOnDetails UserLogOnDetails { get; set; }
    }
}
