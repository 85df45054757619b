using System;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    /// <summary>
    /// Container for any broadcast messages related to module changed event
    /// </summary>
    [Serializable]
    public class ModuleChangedArgs : BroadcastArgs
    {
        #region public properties
        /// <summary>
        /// Gets or sets the name of the module.
        /// </summary>
        /// <value>The name of the module.</value>
        public string ModuleName { get; set; }
        #endregion
    }
}
