/*
 * Reacts to the event raised when a toolbar widget is selected, by running the select-widget use
 * case for that widget. When selection fails, the failure is logged and the error is handed to a
 * dedicated failure-reason handler. A successful selection needs no further work here.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions.ValueTasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.CommandHandlers;

public class ToolbarWidgetSelectedEventHandler : INotificationHandler<ToolbarWidgetSelectedEvent>
{
    public async Task Handle(ToolbarWidgetSelectedEvent notification, CancellationToken cancellationToken)
    {
        // A null event throws ArgumentNullException before the use case is called.
        Guard.Against.Null(notification);
        
        var result = await _useCase.ExecuteAsync(notification.Widget, cancellationToken);
        // The failure-reason handler is called only on failure and only after the log entry, with
        // the same error value.
        if (result.IsFailure)
        {
            _logger.LogInformation("Failed to select widget {Widget}, {ErrorReason}", notification.Widget, result.Error);
            _errorHandler.HandleFailureReason(result.Error);
        }
    }
    
    public ToolbarWidgetSelectedEventHandler(
        SelectWidgetUseCase useCase,
        SelectWidgetUseCaseFailureReasonHandler errorHandler,
        ILogger<ToolbarWidgetSelectedEventHandler> logger)
    {
        _useCase = Guard.Against.Null(useCase);
        _errorHandler = Guard.Against.Null(errorHandler);
        // Only the logger may be absent, and then it becomes a no-op logger.
        _logger = logger ?? new NullLogger<ToolbarWidgetSelectedEventHandler>();
    }
    
    private readonly SelectWidgetUseCaseFailureReasonHandler _errorHandler;
    private readonly SelectWidgetUseCase _useCase;
    private readonly ILogger<ToolbarWidgetSelectedEventHandler> _logger;
}
