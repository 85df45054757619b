/*
 * Holds the MIME type string used for consultation note content.
 */
namespace Ixtarex.Toolbar.Client;

public static class MimeTypes
{
    public const string ConsultationNoteMimeType = "text/vnd.ixtarex.conneqt.consultation";
}
