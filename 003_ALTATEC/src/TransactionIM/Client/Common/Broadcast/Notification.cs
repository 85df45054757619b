using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    /// <summary>
    /// Notification
    /// </summary>
    public class Notification
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the encrypted notification.
        /// </summary>
        /// <value>The encrypted notification.</value>
        public byte[] EncryptedNotification;

        /// <summary>
        /// Gets or sets the type of the broadcast.
        /// </summary>
        /// <value>The type of the broadcast.</value>
        public BroadcastType BroadcastType { get; set; }

        #endregion
    }
}
