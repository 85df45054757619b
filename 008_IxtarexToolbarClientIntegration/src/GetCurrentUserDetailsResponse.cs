namespace Ixtarex.Toolbar.Client.Integration
{
    /// <summary>
    /// Details of the user currently signed in to the PAS, with a token for calling the API on
    /// their behalf.
    /// </summary>
    public class GetCurrentUserDetailsResponse
    {
        /// <summary>
        /// Access token the client presents when calling the API for this user.
        /// </summary>
        public string ApiAccessToken { get; set; }
        /// <summary>
        /// Username of this user as recognized by the PAS
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// First name of this user
        /// </summary>
        public string FirstName { get; set; }
        /// <summary>
        /// Last name of this user
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// Name of the organisation where this user is located
        /// </summary>
        public string OrganisationName { get; set; }
        /// <summary>
        /// ODS code of the organisation where this user is located
        /// </summary>
        public string OrganisationId { get; set; }
    }
}
