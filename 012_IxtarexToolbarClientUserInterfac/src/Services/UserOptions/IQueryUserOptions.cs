namespace Ixtarex.Toolbar.Client.UserInterface.Services.UserOptions;

/// <summary>
/// Tells whether the local system has user options, and whether a mandatory one has no value.
/// </summary>
public interface IQueryUserOptions
{
    bool HasOptions();

    bool IsMissingMandatoryValues();
}
