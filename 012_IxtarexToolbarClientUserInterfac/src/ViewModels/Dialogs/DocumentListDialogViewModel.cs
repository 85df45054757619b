/*
 * Keeps a bindable list of downloaded messages in step with mediator notifications, and publishes
 * requests to refresh the list or preview a message. A refresh sets IsRefreshInProgress, which
 * disables the refresh command, and publishes a download command; the flag clears only when a
 * MessagesRetrievedEvent is handled. A MessageListChangedEvent replaces the whole list on the
 * user-interface thread, and selecting a message publishes it for preview. A separate proxy class
 * forwards both notifications to the Handle methods here.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Ardalis.GuardClauses;
using AsyncAwaitBestPractices.MVVM;
using MediatR;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;
using Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Dialogs;

public class DocumentListDialogViewModel : IViewModel
{
    private readonly IMediator _mediator;
    private readonly ILogger<DocumentListDialogViewModel> _logger;
    private readonly UserInterfaceHelper _userInterfaceHelper = new();
    private bool _isRefreshInProgress;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public IAsyncCommand RefreshCommand { get; }

    public ObservableCollection<DownloadedMessage> DownloadedMessages { get; } = [];

    public bool IsRefreshInProgress
    {
        get => _isRefreshInProgress;
        private set
        {
            if (_isRefreshInProgress == value)
                return;

            _isRefreshInProgress = value;
            OnPropertyChanged();

            // The command's enabled state depends on this flag, and the re-query is sent to the
            // user-interface thread because the flag is also changed from notification handlers,
            // which need not run on that thread.
            _userInterfaceHelper.ExecuteOnUserInterfaceThread(() => RefreshCommand.RaiseCanExecuteChanged());
        }
    }

    public DocumentListDialogViewModel()
    {
    }

    public DocumentListDialogViewModel(IMediator mediator, UserInterfaceHelper userInterfaceHelper, ILogger<DocumentListDialogViewModel>? logger)
    {
        _mediator = Guard.Against.Null(mediator);
        _userInterfaceHelper = Guard.Against.Null(userInterfaceHelper);
        // A null logger is replaced by a no-op logger, so logging calls need no null checks.
        _logger = logger ?? new Microsoft.Extensions.Logging.Abstractions.NullLogger<DocumentListDialogViewModel>();

        RefreshCommand = new AsyncCommand(OnRefreshAsync, _ => !IsRefreshInProgress);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Handles the <see cref="MessageListChangedEvent"/> notification.
    /// </summary>
    /// <param name="notification"> The notification containing the retrieved messages.</param>
    /// <param name="cancellationToken"> The cancellation token.</param>
    public Task Handle(MessageListChangedEvent notification, CancellationToken cancellationToken)
    {
        Guard.Against.Null(notification);

        _logger.LogInformation("Handling MessagesRetrievedEvent notification with {Count} messages", notification.Messages.Count);

        // The projection is deferred, so it runs when the list is filled on the user-interface
        // thread; a missing subject becomes its default value and a missing summary becomes an
        // empty string.
        var models = notification.Messages.Select(x => new DownloadedMessage(x.EffectiveDateTime, x.SenderName, x.Subject.GetValueOrDefault(), x.SummaryText.HasValue ? x.SummaryText.Value : string.Empty, x));

        lock (DownloadedMessages)
        {
            _userInterfaceHelper.ExecuteOnUserInterfaceThread(() =>
            {
                // The list is cleared and refilled rather than merged, so an event with no
                // messages empties it.
                DownloadedMessages.Clear();

                foreach (var model in models)
                {
                    DownloadedMessages.Add(model);
                }
            });
        }

        OnPropertyChanged(nameof(DownloadedMessages));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles the selection of a message.
    /// </summary>
    /// <param name="message">The selected message.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task OnMessageSelectedAsync(DownloadedMessage? message, CancellationToken cancellationToken)
    {
        // A null selection publishes nothing.
        if (message is not null)
        {
            var messageSelectedEvent = new MessageSelectedForPreviewEvent(message.Message);

            await _mediator.Publish(messageSelectedEvent, cancellationToken);
        }
    }

    /// <summary>
    /// Handles the asynchronous operation of refreshing the document list.
    /// </summary>
    private async Task OnRefreshAsync()
    {
        IsRefreshInProgress = true;

        var command = new DownloadLatestMessagesCommand();
        // IsRefreshInProgress is not reset here; it stays true until a MessagesRetrievedEvent
        // reaches the Handle method below.
        await _mediator.Publish(command);
    }

    public Task Handle(MessagesRetrievedEvent notification, CancellationToken cancellationToken)
    {
        IsRefreshInProgress = false;

        return Task.CompletedTask;
    }
}
