using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    /// <summary>
    /// Transaction IM broadcast message args
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ModuleChangedArgs))]
    [XmlInclude(typeof(PatientChangedArgs))]
    [XmlInclude(typeof(SessionStatusChangedArgs))]
    [XmlInclude(typeof(SubscriberRemovedArgs))]
    public abstract class BroadcastArgs
    {
        #region public properties
        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the type of the broadcast.
        /// </summary>
        /// <value>The type of the broadcast.</value>
        public BroadcastType BroadcastType { get; set; }

        /// <summary>
        /// Gets or sets the subscriber identifier.
        /// </summary>
        /// <value>The subscriber identifier.</value>
        public Guid SubscriberIdentifier { get; set; }
        #endregion
    }
}
