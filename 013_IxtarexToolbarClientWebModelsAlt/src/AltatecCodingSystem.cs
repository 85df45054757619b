namespace Ixtarex.Toolbar.Client.Web.Models.Altatec
{
    /// <summary>
    /// SNOMED is the default value, zero, of this enum; NotSpecified leaves the scheme to the server.
    /// </summary>
    public enum AltatecCodingSystem
    {
        SNOMED,
        NotSpecified
    }
}
