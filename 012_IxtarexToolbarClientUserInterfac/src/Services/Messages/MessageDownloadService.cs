/*
 * Handles the download command by fetching pending messages for the current user and publishing a
 * MessagesRetrievedEvent. If no user is present, it publishes an empty list instead. Messages from
 * senders that fail the supplier check are rejected through a silent RejectImportMessageCommand
 * and removed before publishing. A single-entry semaphore makes overlapping Handle calls on this
 * instance run one after another.
 */
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ardalis.GuardClauses;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UserInterface.Commands;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class MessageDownloadService : INotificationHandler<DownloadLatestMessagesCommand>
{
  private readonly ILoggedInUserStore _userPrincipalProvider;
  private readonly IServerCommunications _serverCommunications;
  private readonly IMediator _mediator;
  private readonly IVerifySupportedSystemSupplier _credentialsChecker;
  private readonly ILogger<MessageDownloadService> _logger;
  /// <summary>
  /// Initial count 1 allows only one download at a time; a second command waits here until the
  /// first releases it.
  /// </summary>
  private readonly SemaphoreSlim _lock = new(1);

  public MessageDownloadService(ILoggedInUserStore userPrincipalProvider, IServerCommunications serverCommunications, IMediator mediator, IVerifySupportedSystemSupplier credentialsChecker, ILogger<MessageDownloadService> logger)
  {
    _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider, nameof(userPrincipalProvider));
    _serverCommunications = Guard.Against.Null(serverCommunications, nameof(serverCommunications));
    _mediator = Guard.Against.Null(mediator, nameof(mediator));
    _credentialsChecker = Guard.Against.Null(credentialsChecker, nameof(credentialsChecker));
    _logger = logger ?? NullLogger<MessageDownloadService>.Instance;
  }

  public async Task Handle(DownloadLatestMessagesCommand notification, CancellationToken cancellationToken)
  {
    // Set only after WaitAsync returns, so a cancellation while waiting never releases a semaphore
    // this call did not acquire.
    var lockTaken = false;
    try
    {
      await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
      lockTaken = true;
      _logger.LogInformation("Starting download of messages from the remote server");

      var authenticationResult = _userPrincipalProvider.GetUserPrincipal();
      if (authenticationResult.IsFailure)
      {
        // A successful empty result is published so listeners are told that no messages are
        // available.
        _logger.LogInformation("Aborting download of messages as no current user is present, publishing zero messages available" );
        var result = new PendingMessageResponse {PendingMessages = Array.Empty<PendingMessage>()};
        await ProcessDownloadResult(Result.Success(result), cancellationToken).ConfigureAwait(false);
        return;
      }

      var messages = await DownloadMessagesFromServer(authenticationResult.Value, cancellationToken).ConfigureAwait(false);
      await ProcessDownloadResult(messages, cancellationToken).ConfigureAwait(false);
      _logger.LogInformation("Completed download of messages from the remote server");
    }
    catch (OperationCanceledException e)
    {
      // Only cancellation is handled here; any other exception propagates to the publisher after
      // the finally block releases the lock.
      _logger.LogWarning(e, "Download of messages was cancelled");
    }
    finally
    {
      if (lockTaken)
      {
        _lock.Release();
      }
    }
  }

  private async Task ProcessDownloadResult(Result<PendingMessageResponse> messages, CancellationToken cancellationToken)
  {
    // On a failed server call nothing is published, so listeners keep whatever list they last
    // received.
    if (messages.IsFailure)
    {
      return;
    }
    // Working copy: removals happen here, while the loop below walks a separate copy, so removing
    // entries does not disturb iteration.
    var validMessages = messages.Value.PendingMessages.ToList();

    if (validMessages.Any())
    {
      foreach (var message in messages.Value.PendingMessages.ToList())
      {
        // The sender id is checked as a third-party supplier for each message. For example, with
        // three messages where one sender fails the check, one reject command is sent and the
        // event carries two messages.
        var supplier = new ThirdPartyContext(message.Sender.Id.Value);
        var validSender = await _credentialsChecker.VerifySupportedSystemSupplierAsync(supplier, cancellationToken).ConfigureAwait(false);
        if(!validSender)
        {
          _logger.LogWarning("Rejecting message {MessageId} as no credentials exist for sender {SenderId}", message.MessageId, message.Sender.Id.Value);
          // Silent is set to true on the rejection; the user-facing effect of that flag is decided
          // by the command's handler.
          var rejectMessage = new RejectImportMessageCommand(new MessageId(message.MessageId), "No credentials are available for this sender for the current PAS system.") { Silent = true };
          await _mediator.Send(rejectMessage, cancellationToken).ConfigureAwait(false);

          validMessages.Remove(message);
        }
      }
    }

    var eventToPublish = new MessagesRetrievedEvent(validMessages.ToArray() ?? Array.Empty<PendingMessage>());

    _logger.LogInformation("Publishing MessagesRetrievedEvent with {Count} messages", eventToPublish.Messages.Count);
    await _mediator.Publish(eventToPublish, cancellationToken).ConfigureAwait(false);
    _logger.LogInformation("Published MessagesRetrievedEvent with {Count} messages", eventToPublish.Messages.Count);
  }

  private async Task<Result<PendingMessageResponse>> DownloadMessagesFromServer(ToolbarUserPrincipal user, CancellationToken cancellationToken)
  {
    _logger.LogInformation("Download of messages continuation as user session id is present");

    // Returns the server's Result as it is, so a failure reaches ProcessDownloadResult and nothing
    // is published.
    var messages = await _serverCommunications.GetMessagesAsync(user, cancellationToken).ConfigureAwait(false);
    _logger.LogInformation("Download of messages from server completed with success status {IsSuccess}", messages.IsSuccess);
    return messages;
  }
}
