using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for a swap module request
    /// </summary>
    [Serializable]
    public class SwapModuleRequest : DecryptedRequest
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public string ModuleName { get; set; }

        #endregion
    }
}
