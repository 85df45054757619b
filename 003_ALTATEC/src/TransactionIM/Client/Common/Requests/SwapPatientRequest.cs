using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for a swap patient request
    /// </summary>
    [Serializable]
    public class SwapPatientRequest : DecryptedRequest
    {
        #region Properties
        /// <summary>
        /// Gets or sets the patient identifier.
        /// </summary>
        /// <value>The patient identifier.</value>
        public PatientIdentifier PatientIdentifier { get; set; }
        #endregion
    }
}
