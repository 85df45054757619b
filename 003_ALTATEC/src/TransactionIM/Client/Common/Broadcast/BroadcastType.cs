namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    /// <summary>
    /// Broadcast args type
    /// </summary>
    public enum BroadcastType
    {
        /// <summary>
        /// States that the broadcast args is pertinent to a patient changed event
        /// </summary>
        PatientChanged = 0,

        /// <summary>
        /// States that the broadcast args is pertinent to a module changed event
        /// </summary>
        ModuleChanged = 1,

        /// <summary>
        /// States that the broadcast args is pertinent to a session status changed event
        /// </summary>
        SessionStatusChanged = 2,

        /// <summary>
        /// States that the broadcast args is part of the client being removed from Altatec web. I.e. the Transaction IM session has been closed and the actual client must be shutdown.
        /// </summary>
        SubscriberRemoved = 3
    }
}
