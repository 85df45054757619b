using System;

namespace Altatec.TransactionIM.Client.Common
{
    /// <summary>
    /// Type of request messages to the Altatec Web
    /// </summary>
    [Serializable]
    public enum MessageType
    {
        /// <summary>
        /// Numbers are fixed explicitly; give new members new values rather than renumbering.
        /// </summary>
        GetPublicKey = 0,
        Subscribe = 1,
        Unsubscribe = 2,
        SwapPatient = 3,
        SwapModule = 4,
        Delete = 5,
        Error = 6
    }
}
