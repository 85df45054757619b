/*
 * Holds four strings: a title, a question, and labels for the confirm and reject buttons.
 */
namespace Ixtarex.Toolbar.Client.UserInterface;

public record ShowConfirmationMessageBoxOptions(
    string Title,
    string QuestionText,
    string ConfirmationButtonLabel,
    string RejectionButtonLabel);
