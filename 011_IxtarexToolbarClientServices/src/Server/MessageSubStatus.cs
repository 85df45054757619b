/*
 * Qualifier for a message status; automatic import is the only value.
 */
namespace Ixtarex.Toolbar.Client.Services.Server;

public enum MessageSubStatus
{
    AutoImport
}
