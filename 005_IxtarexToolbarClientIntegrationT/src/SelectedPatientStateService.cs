/*
 * Tracks which patient is open in the desktop client and publishes a SubjectContextChangedEvent
 * through MediatR only when that patient changes. UpdateSelectedPatientStateAsync resolves, in
 * order, the logged-in user, the connection data, the current activity's patient id and then the
 * patient record. Any step that yields nothing falls through to HandleNoPatientRecordAsync. The
 * last announced patient lives in IMemoryCache under one fixed key. The read, add and clear
 * helpers all share that entry, and it decides whether an event is due.
 */
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Caching.Memory;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Events;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

public class SelectedPatientStateService
{
    private readonly ILoggedInUserStore _userPrincipalProvider;
    private readonly SystmOneConnectionDataFactory _connectionDataFactory;
    private readonly DesktopClientProxy _desktopClientProxy;
    private readonly IMemoryCache _cache;
    private readonly IMediator _mediator;
    /// <summary>
    /// Single fixed key for the cached patient; internal so other code in the assembly can address
    /// the same entry.
    /// </summary>
    internal const string CacheKey = nameof(SelectedPatientStateService);

    public SelectedPatientStateService(
        ILoggedInUserStore userPrincipalProvider,
        SystmOneConnectionDataFactory connectionDataFactory,
        DesktopClientProxy desktopClientProxy,
        IMemoryCache cache,
        IMediator mediator)
    {
        _userPrincipalProvider = userPrincipalProvider;
        _connectionDataFactory = connectionDataFactory;
        _desktopClientProxy = desktopClientProxy;
        _cache = cache;
        _mediator = mediator;
    }

    /// <summary>
    /// The cache is read before any remote call, so the comparison below is against the patient
    /// announced by an earlier pass. When the same patient stays selected,
    /// GetLocalPatientInstanceAsync returns that cached instance and the method returns without
    /// publishing.
    /// </summary>
    public async Task UpdateSelectedPatientStateAsync(CancellationToken cancellationToken)
    {
        // Get the current cached patient and determine if there's a change of state
        var currentCachedValue = ReadFromCache();
        var currentUserResult = _userPrincipalProvider.GetUserPrincipal();
        if (currentUserResult.IsFailure)
        {
            // There's no user so there can be no patient so clean up
            await HandleNoPatientRecordAsync(cancellationToken).ConfigureAwait(false);
            return;
        }

        var user = currentUserResult.Value;
        var connectionDataResult = await GetConnectionDataAsync(cancellationToken).ConfigureAwait(false);
        if (connectionDataResult.IsFailure)
        {
            await HandleNoPatientRecordAsync(cancellationToken).ConfigureAwait(false);
            return;
        }

        var connectionData = connectionDataResult.Value;
        var currentSelectedPatientId = await GetLocalPatientInstanceIdAsync(user, connectionData, cancellationToken)
            .ConfigureAwait(false);
        if (currentSelectedPatientId.HasNoValue)
        {
            // There's no selected patient, let's clean up
            await HandleNoPatientRecordAsync(cancellationToken).ConfigureAwait(false);
            return;
        }

        var currentSelectedPatient = await GetLocalPatientInstanceAsync(user, connectionData, currentSelectedPatientId.Value, cancellationToken)
            .ConfigureAwait(false);
        if (currentSelectedPatient.HasNoValue)
        {
            // There's no selected patient, let's clean up
            await HandleNoPatientRecordAsync(cancellationToken).ConfigureAwait(false);
            return;
        }

        // If the selected patient is the same as what we cached, we've no further work to do
        if (currentSelectedPatient.Value.Id.Equals(currentCachedValue?.Id))
        {
            return;
        }

        // Reached when the cache was empty (Equals with a null argument is false) or held a
        // different id. The cache is set before publishing, so an exception or cancellation during
        // Publish does not cause this patient to be announced again on the next pass.
        AddToCache(currentSelectedPatient.Value);

        var message = new SubjectContextChangedEvent(currentSelectedPatient.Value);
        await _mediator.Publish(message, cancellationToken).ConfigureAwait(false);
    }

    private async Task<Result<SystmOneConnectionData>> GetConnectionDataAsync(CancellationToken cancellationToken)
    {
        // Passing None makes the factory fall back to
        // TppLocalSystemConnection.DalrirelToolbarContext, whose identifier then becomes the
        // ClientId.
        var connectionDataResult = await _connectionDataFactory.GetConnectionDataAsync(Maybe<ThirdPartyContext>.None, cancellationToken)
            .ConfigureAwait(false);

        return connectionDataResult;
    }

    private async Task<Maybe<LocalPatientInstanceId>> GetLocalPatientInstanceIdAsync(ToolbarUserPrincipal user, SystmOneConnectionData connectionData, CancellationToken cancellationToken)
    {
        var result = await _desktopClientProxy.GetCurrentActivityAsync(user, connectionData, cancellationToken).ConfigureAwait(false);
        // Both a failed call and a successful call with no current activity map to None, so
        // callers only need to check HasNoValue.
        var incomingData = result is not { IsSuccess: true, Value.HasValue: true }
            ? Maybe<LocalPatientInstanceId>.None
            : Maybe<LocalPatientInstanceId>.From(result.Value.Value);

        return incomingData;
    }

    private async Task<Maybe<LocalPatientInstance>> GetLocalPatientInstanceAsync(
        ToolbarUserPrincipal user, SystmOneConnectionData connectionData, LocalPatientInstanceId id, CancellationToken cancellationToken)
    {
        // Reusing the cached instance when the id matches avoids a desktop patient fetch on every
        // unchanged poll.
        var cachedValue = ReadFromCache();
        if (cachedValue is not null && cachedValue.Id.Equals(id))
        {
            return cachedValue;
        }

        var result = await _desktopClientProxy.GetDesktopPatientAsync(user, connectionData, id, cancellationToken)
            .ConfigureAwait(false);
        var incomingData = result is not { IsSuccess: true, Value.HasValue: true }
            ? Maybe<LocalPatientInstance>.None
            : LocalPatientInstanceFactory.FromDesktopPatient(result.Value.Value);

        return incomingData;
    }

    private async Task HandleNoPatientRecordAsync(CancellationToken cancellationToken)
    {
        // The flag must be taken before ClearCache, since afterwards the read is always null.
        // Repeated passes with no patient therefore publish nothing after the first.
        var hasCachedValue = ReadFromCache() is not null;
        ClearCache();
        if (hasCachedValue)
        {
            // An empty Maybe tells handlers the patient context has gone.
            var message = new SubjectContextChangedEvent(Maybe<LocalPatientInstance>.None);
            await _mediator.Publish(message, cancellationToken).ConfigureAwait(false);
        }
    }

    private LocalPatientInstance? ReadFromCache() =>
        _cache.Get<LocalPatientInstance>(CacheKey);

    private void AddToCache(LocalPatientInstance instance) =>
        _cache.Set(CacheKey, instance);

    private void ClearCache() =>
        _cache.Remove(CacheKey);
}
