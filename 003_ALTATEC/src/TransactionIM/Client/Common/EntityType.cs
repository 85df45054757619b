using System;

namespace Altatec.TransactionIM.Client.Common
{
    /// <summary>
    /// Type of entities in records
    /// </summary>
    [Serializable]
    public enum EntityType
    {
        /// <summary>
        /// The value is set explicitly; keep existing numbers when adding members.
        /// </summary>
        Attachment = 0
    }
}
