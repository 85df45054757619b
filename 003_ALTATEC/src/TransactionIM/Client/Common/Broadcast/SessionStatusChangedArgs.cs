using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    /// <summary>
    /// Session status changed.
    /// </summary>
    [Serializable]
    public class SessionStatusChangedArgs : BroadcastArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is session locked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is session locked; otherwise, <c>false</c>.
        /// </value>
        public bool IsSessionLocked { get; set; }
    }
}
