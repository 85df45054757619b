namespace ALTATEC.TransactionIM.Client.Common
{
    /// <summary>
    /// Type of responses from the Altatec Web
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// System level exception with Transaction IM
        /// </summary>
        Exception = 0,

        /// <summary>
        /// An error response from the Altatec Web. These typically represent events that will not cause errors in the Transaction IM Client
        /// </summary>
        ServerResponse = 1
    }
}
