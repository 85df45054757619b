namespace Ixtarex.Toolbar.Client.Integration.Altatec.TransactionIM
{
    /// <summary>
    /// Swap patient notification change type.
    /// </summary>
    public enum SwapPatientNotificationChangeType
    {
        /// <summary>
        /// Patient record selected.
        /// </summary>
        PatientRecordSelected,
        /// <summary>
        /// No patient record selected.
        /// </summary>
        NoPatientRecordSelected
    }
}
