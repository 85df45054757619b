using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// An un-subscribe request
    /// </summary>
    [Serializable]
    public class UnsubscribeRequest : DecryptedRequest
    {
    }
}
