/*
 * Returns the application version as a single ApplicationVersion value.
 */
namespace Ixtarex.Toolbar.Client.Services.Versioning;

public interface IVersionInformationService
{
    ApplicationVersion GetVersion();
}
