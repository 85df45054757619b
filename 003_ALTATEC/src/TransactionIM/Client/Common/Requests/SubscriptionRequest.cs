using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for subscriptions.
    /// </summary>
    [Serializable]
    public class SubscriptionRequest : DecryptedRequest
    {
        /// <summary>
        /// Gets or sets the application identifier.
        /// </summary>
        /// <value>The application identifier.</value>
        public string ApplicationIdentifier { get; set; }
    }
}
