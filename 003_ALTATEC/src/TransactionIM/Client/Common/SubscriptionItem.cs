using System;

namespace Altatec.TransactionIM.Client.Common
{
    /// <summary>
    /// Type of events that the Transaction IM client can subscribe for
    /// </summary>
    [Serializable]
    public enum SubscriptionItem
    {
        /// <summary>
        /// SwapPatient, SwapModule and Delete share values 3 to 5 with the same-named MessageType
        /// members; renumbering either enum breaks that match.
        /// </summary>
        NotifyOnPatientChanged = 0,
        NotifyOnModuleChanged = 1,
        NotifyOnSessionStatusChanged = 2,
        SwapPatient = 3,
        SwapModule = 4,
        Delete = 5
    }
}
