/*
 * Pairs a select-widget failure reason with an optional message, null by default.
 */
namespace Ixtarex.Toolbar.Client.UseCases.SelectWidget
{
    public record SelectWidgetUseCaseError(
        SelectWidgetUseCaseFailureReason Reason,
        string? Message = default);
}
