/*
 * Immutable snapshot of one diagnostic check's state; callers replace the whole object rather than
 * change its flags.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

public class DiagnosticStepViewModel
{
    public required string Name { get; init; }

    public string Message { get; init; } = string.Empty;

    public required bool IsSuccessful { get; init; }

    public required bool IsFailure { get; init; }

    public required bool InProgress { get; init; }
}
