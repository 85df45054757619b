/*
 * Carries the text and title for a message box, as a record with value equality.
 */
namespace Ixtarex.Toolbar.Client.UserInterface;

public record ShowMessageBoxOptions(string Text, string Title);
