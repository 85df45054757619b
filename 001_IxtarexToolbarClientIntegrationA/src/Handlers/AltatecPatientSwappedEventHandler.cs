/*
 * Turns an ALTATEC patient swap notification into a SubjectContextChangedEvent published through
 * MediatR. Handle switches on the change type: a selection first reads the logged-in toolbar user
 * principal, then asks GetCurrentSubjectData for the current subject using that principal and the
 * toolbar context, while a deselection skips both lookups. When the lookup finds no user or no
 * subject, the handler still publishes an event, carrying an empty subject, and logs a warning
 * instead of throwing. A change type outside the two handled values makes Handle throw.
 */
using Ardalis.GuardClauses;

using CSharpFunctionalExtensions;

using MediatR;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Ixtarex.Toolbar.Client.Integration.Altatec.Events;
using Ixtarex.Toolbar.Client.Integration.Altatec.TransactionIM;
using Ixtarex.Toolbar.Client.Integration.Events;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.Handlers;

/// <summary>
/// Handles a patient swap in ALTATEC by publishing a SubjectContextChangedEvent, with the patient when
/// one is found and empty otherwise.
/// </summary>
public class AltatecPatientSwappedEventHandler : INotificationHandler<AltatecPatientSwappedEvent>
{
    /// <summary>
    /// Dependencies are set once by the constructor and never reassigned, so one handler instance
    /// can serve repeated notifications.
    /// </summary>
    private readonly GetCurrentSubjectData _getCurrentSubjectData;
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly IMediator _mediator;
    private readonly ILogger<AltatecPatientSwappedEventHandler> _logger;

    public AltatecPatientSwappedEventHandler(
        GetCurrentSubjectData getCurrentSubjectData,
        ILoggedInUserStore userPrincipalProvider,
        IMediator mediator,
        ILogger<AltatecPatientSwappedEventHandler> logger)
    {
        // Null service dependencies fail at construction; a null logger is replaced with a
        // NullLogger so later log calls need no checks.
        _getCurrentSubjectData = Guard.Against.Null(getCurrentSubjectData);
        _userPrincipalProvider = Guard.Against.Null(userPrincipalProvider);
        _mediator = Guard.Against.Null(mediator);
        _logger = logger ?? new NullLogger<AltatecPatientSwappedEventHandler>();
    }

    public async Task Handle(AltatecPatientSwappedEvent notification, CancellationToken cancellationToken)
    {
        _logger.LogDebug(
            "Entered Handler for {event} with swap type {swapPatientType}",
            nameof(AltatecPatientSwappedEventHandler),
            notification.SwapPatientNotificationChangeType);

        switch (notification.SwapPatientNotificationChangeType)
        {
            case SwapPatientNotificationChangeType.PatientRecordSelected:
                await HandlePatientRecordSelectedAsync(cancellationToken).ConfigureAwait(false);
                break;

            case SwapPatientNotificationChangeType.NoPatientRecordSelected:
                await HandleNoPatientRecordSelected(cancellationToken).ConfigureAwait(false);
                break;

            // Any value besides the two cases, such as an integer cast to the enum type, throws
            // ArgumentOutOfRangeException and publishes nothing.
            default:
                throw new ArgumentOutOfRangeException(
                    nameof(notification.SwapPatientNotificationChangeType),
                    "Encountered an unexpected swapPatientType enum value");
        }
    }

    private async Task HandlePatientRecordSelectedAsync(CancellationToken cancellationToken)
    {
        _logger.LogDebug(
            "Handling that a new patient has been selected in ALTATEC PAS - attempting to get patient details");

        // A missing user or subject comes back as None, so this path still reaches the publish
        // below.
        Maybe<LocalPatientInstance> localPatientInstance = await GetLocalPatientInstanceAsync(cancellationToken)
            .ConfigureAwait(false);

        // With no patient the event is still built with an explicit None, so subscribers learn the
        // context is now empty rather than hearing nothing.
        SubjectContextChangedEvent message = localPatientInstance.HasValue
            ? new SubjectContextChangedEvent(localPatientInstance.Value)
            : new SubjectContextChangedEvent(Maybe<LocalPatientInstance>.None);

        await _mediator.Publish(message, cancellationToken).ConfigureAwait(false);

        _logger.LogDebug(
            "The {event} event has been published, event includes subject details is {includesPatientDetails}",
            nameof(SubjectContextChangedEvent),
            message.Subject.HasValue);
    }

    /// <summary>
    /// Deselection never queries ALTATEC; it only clears the subject.
    /// </summary>
    private async Task HandleNoPatientRecordSelected(CancellationToken cancellationToken)
    {
        var message = new SubjectContextChangedEvent(Maybe<LocalPatientInstance>.None);

        _logger.LogDebug(
            "Handling that no patient is currently selected in ALTATEC PAS - about to publish {event} event with no patient subject",
            nameof(SubjectContextChangedEvent));

        await _mediator.Publish(message, cancellationToken).ConfigureAwait(false);

        _logger.LogDebug(
            "The {event} event has been published with no patient subject",
            nameof(SubjectContextChangedEvent));
    }

    private async Task<Maybe<LocalPatientInstance>> GetLocalPatientInstanceAsync(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Attempting to get patient details for newly selected patient");
        _logger.LogDebug("Getting current toolbar user principal");

        // Without a principal the subject query cannot be made; the method returns None before
        // contacting ALTATEC, and the caller publishes an empty subject.
        Result<Ixtarex.Toolbar.Client.Authentication.ToolbarUserPrincipal> currentUserResult = _userPrincipalProvider.GetUserPrincipal();
        if (currentUserResult.IsFailure)
        {
            _logger.LogWarning(
                "Unable to get current toolbar user principal, error was {error}",
                currentUserResult.Error);
            return Maybe<LocalPatientInstance>.None;
        }

        _logger.LogDebug(
            "Current toolbar user principal has identity count of {identitiesCount}",
            currentUserResult.Value.Identities.Count());

        _logger.LogDebug("Get current subject");

        // The principal and the fixed toolbar context from AltatecLocalSystemConnection go in
        // together; the result carries either an error or a Maybe that may itself be empty.
        FaultableQueryResult<LocalPatientInstance>
            currentSubjectResult = await _getCurrentSubjectData.GetCurrentSubjectAsync(
                currentUserResult.Value,
                AltatecLocalSystemConnection.DalrirelToolbarContext,
                cancellationToken).ConfigureAwait(false);

        // A patient is returned only when the query succeeded and its Maybe holds a value; this
        // property pattern checks both in one step.
        if (currentSubjectResult is { IsSuccess: true, Value.HasValue: true })
        {
            return Maybe<LocalPatientInstance>.From(currentSubjectResult.Value.Value);
        }

        // The checks below only choose what to log, and every path past them ends in None.
        if (!currentSubjectResult.IsSuccess)
        {
            _logger.LogWarning(
                "Failed to get current subject from ALTATEC PAS, error was {error}",
                currentSubjectResult.Error);
        }

        if (currentSubjectResult.Value.HasNoValue)
        {
            _logger.LogWarning(
                "Get current subject record from ALTATEC PAS returned success, but did not contain a subject value in result");
        }

        // Example: a success holding None logs the second warning and arrives here, giving the
        // same empty subject as a failed query.
        return Maybe<LocalPatientInstance>.None;
    }
}
