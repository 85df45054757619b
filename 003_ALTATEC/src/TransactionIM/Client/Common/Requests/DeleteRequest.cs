using System;

namespace Altatec.TransactionIM.Client.Common.Requests
{
    /// <summary>
    /// Container for a delete request
    /// </summary>
    [Serializable]
    public class DeleteRequest : DecryptedRequest
    {
        /// <summary>
        /// Gets or sets the patient identifier.
        /// </summary>
        /// <value>The patient identifier.</value>
        public PatientIdentifier PatientIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the entity guid.
        /// </summary>
        /// <value>The entity guid.</value>
        public Guid EntityGuid { get; set; }

        /// <summary>
        /// Gets or sets the type of the entity.
        /// </summary>
        /// <value>The type of the entity.</value>
        public EntityType EntityType { get; set; }
    }
}
