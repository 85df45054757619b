using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    /// <summary>
    /// Container for any broadcast messages related to patient changed event.
    /// </summary>
    [Serializable]
    public class PatientChangedArgs : BroadcastArgs
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the patient identifiers.
        /// </summary>
        /// <value>The patient identifiers.</value>
        public List<PatientIdentifier> PatientIdentifiers { get; set; }
        #endregion
    }
}
