using System;

namespace ALTATEC.Integration.NamedPipes.Client
{
    /// <summary>
    /// Notification info.
    /// </summary>
    public interface INotificationInfo
    {
        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <value>The time.</value>
        DateTime Time { get; }

        /// <summary>
        /// Gets or sets the notification header.
        /// </summary>
        /// <value>The notification header.</value>
        string NotificationHeader { get; set; }

        /// <summary>
        /// Gets or sets the notification message.
        /// </summary>
        /// <value>The notification message.</value>
        string NotificationMessage { get; set; }
    }
}
