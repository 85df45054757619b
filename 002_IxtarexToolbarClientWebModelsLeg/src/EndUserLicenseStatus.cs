/*
 * Lists the three acceptance states an end-user license response can report.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Legal;

public enum EndUserLicenseStatus
{
    NeverAccepted,
    RequiresUpdate,
    Accepted
}
