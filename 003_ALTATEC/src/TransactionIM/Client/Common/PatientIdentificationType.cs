using System;

namespace Altatec.TransactionIM.Client.Common
{
    /// <summary>
    /// Represents the means of identifying a patient
    /// </summary>
    [Serializable]
    public enum PatientIdentificationType
    {
        /// <summary>
        /// Numbers are fixed explicitly; give new members new values rather than renumbering.
        /// </summary>
        InternalGuid = 0,
        NhsNumber = 1,
    }
}
