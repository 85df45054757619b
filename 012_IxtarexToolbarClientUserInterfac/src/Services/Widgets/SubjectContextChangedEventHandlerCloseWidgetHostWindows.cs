/*
 * Handles each SubjectContextChangedEvent by passing the new subject, which may be none, to every
 * open widget host window view model from the provider. The view model decides whether its window
 * then closes; its ShouldClose value is only logged here. The work is synchronous, and the
 * cancellation token is not used.
 */
using System.Threading;
using MediatR;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.UserInterface.ViewModels;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Widgets;

/// <summary>
/// An event handler that closes all visible web content that is displaying the context of a subject.
/// </summary>
public class SubjectContextChangedEventHandlerCloseWidgetHostWindows : INotificationHandler<SubjectContextChangedEvent>
{
    private readonly IProvideLoadedWidgetHostWindowViewModels _viewModelProvider;
    private readonly ILogger<SubjectContextChangedEventHandlerCloseWidgetHostWindows> _logger;

    public SubjectContextChangedEventHandlerCloseWidgetHostWindows(
        IProvideLoadedWidgetHostWindowViewModels viewModelProvider,
        ILogger<SubjectContextChangedEventHandlerCloseWidgetHostWindows> logger)
    {
        _viewModelProvider = Guard.Against.Null(viewModelProvider);
        _logger = Guard.Against.Null(logger);
    }

    /// <inheritdoc />
    public Task Handle(SubjectContextChangedEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Processing SubjectContextChangedEvent to notify all WidgetHostWindowViewModel instances of selected patient change");

        // Inform all widget host window view models of the patient change.
        foreach (WidgetHostWindowViewModel viewModel in _viewModelProvider.GetWidgetHostWindowViewModels())
        {
            // Subject is a Maybe, so an event with no current subject is still forwarded.
            NotifyViewModelOfPatientChange(viewModel, notification.Subject);
        }

        _logger.LogDebug("Completed WidgetHostWindowViewModel notifications");

        // Returns an already completed task because all work has run by this point.
        return Task.CompletedTask;
    }

    private void NotifyViewModelOfPatientChange(WidgetHostWindowViewModel viewModel, Maybe<LocalPatientInstance> subject)
    {
        _logger.LogDebug("Passing SubjectContextChangedEvent subject to view model for {Title}",viewModel.Title);
        // Called directly on the handler's thread, not through the application dispatcher.
        viewModel.HandlePatientRecordSelected(subject);

        // Read after the call to record the state the view model set.
        _logger.LogDebug("Completed SubjectContextChangedEvent subject to view model for {Title} resulting in ShouldClose state {ShouldClose}", viewModel.Title, viewModel.ShouldClose);
    }
}
