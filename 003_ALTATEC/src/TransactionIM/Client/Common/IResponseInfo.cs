using ALTATEC.TransactionIM.Client.Common;

namespace ALTATEC.TransactionIM.Client.Common
{
    /// <summary>
    /// Defines a response info for use with display the response status message
    /// </summary>
    public interface IResponseInfo
    {
        /// <summary>
        /// Gets the type of the response.
        /// </summary>
        /// <value>The type of the response.</value>
        ResponseType ResponseType { get; }
        /// <summary>
        /// Gets the response message.
        /// </summary>
        /// <value>The response message.</value>
        string ResponseMessage { get; }
    }
}
