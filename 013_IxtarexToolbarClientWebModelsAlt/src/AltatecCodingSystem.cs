namespace Ixtarex.Toolbar.Client.Web.Models.Altatec
{
    /// <summary>
    /// SNOMED is the only member, so it is also the default value, zero, of this enum.
    /// </summary>
    public enum AltatecCodingSystem
    {
        SNOMED
    }
}
