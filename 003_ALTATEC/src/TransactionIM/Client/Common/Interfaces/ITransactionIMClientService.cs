using Altatec.TransactionIM.Client.Common.Responses;
using Altatec.TransactionIM.Client.Common.Requests;

namespace Altatec.TransactionIM.Client.Common.Interfaces
{
    /// <summary> 
    /// Container for the Channel section of Transaction IM Client. 
    /// </summary> 
    /// <remarks> 
    /// Channel section is a part of the client that is responsible for all communication between client and server (Altatec Web) 
    /// </remarks> 
    public interface ITransactionIMClientService
    {
        /// <summary>
        /// Processes the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns><see cref="TransactionIMBaseResponse"/></returns>
        TransactionIMBaseResponse Process(TransactionIMBaseRequest request);
    }
}
