/*
 * Sends each query to the local TPP desktop client as an XML request message over TppConnection,
 * and writes an audit event before and after every call. The public-facing methods first get a
 * device ID for the connection's ClientId, then build the matching request message, send it
 * through the private SendRequestAsync, and map the typed response into a Result or
 * FaultableQueryResult. Device IDs are loaded once from the key store into a per-instance
 * dictionary. On a miss, a device ID is fetched with a GetFunctions call and saved back to the
 * store. The desktop user from the organisation metadata call is kept in IMemoryCache until logout
 * removes it.
 */
using System.Diagnostics;
using System.Xml;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Auditing;
using Ixtarex.Toolbar.Client.Integration.Tpp.Messages;
using Ixtarex.Toolbar.Client.Integration.Tpp.Messages.Responses;
using Ixtarex.Toolbar.Client.Integration.Tpp.Models;
using Ixtarex.Toolbar.Client.Integration.Tpp.Storage;
using Ixtarex.Toolbar.Client.Integration.Tpp.Resources;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// Proxy to the local TPP desktop client
/// </summary>
public class DesktopClientProxy
{
    /// <summary>
    /// Both semaphores are static, so one lock is shared by every proxy instance in the process.
    /// With a count of 1 each acts as a mutex. This one serialises filling the cached desktop user
    /// and removing it on logout.
    /// </summary>
    private static readonly SemaphoreSlim DesktopUserCacheSemaphore = new(1, 1);
    /// <summary>
    /// Serialises loading, fetching and storing device IDs. When two callers miss the same ClientId
    /// at once, the second waits and then finds the first caller's entry, instead of sending a
    /// second GetFunctions request.
    /// </summary>
    private static readonly SemaphoreSlim DeviceIdSemaphore = new(1, 1);

    private readonly TppConnection _connection;
    private readonly IAuditEventService _auditService;
    private readonly IStoreDeviceIds _keyStore;
    private readonly IMemoryCache _cache;
    private readonly ILogger<DesktopClientProxy> _logger;
    /// <summary>
    /// One shared key for the cached DesktopUser. It does not vary by user or ClientId, so the
    /// cache holds only one desktop user at a time.
    /// </summary>
    internal const string DesktopUserCacheKey = "desktopUser";

    /// <summary>
    /// Stays null until the first GetDeviceIdAsync call, then maps ClientId to device ID. It
    /// belongs to this instance, while the semaphore guarding it is static.
    /// </summary>
    private IDictionary<string, string>? _cachedKeyIds = null;

    /// <summary>
    /// Initialises a new instance of <see cref="DesktopClientProxy"/>
    /// </summary>
    /// <param name="connection">TPP connection</param>
    /// <param name="auditService">Instance of audit service to log requests to</param>
    /// <param name="keyStore">Provider of device IDs</param>
    /// <param name="cache">Caching implementation to use for cachable API endpoints</param>
    /// <param name="logger">Logger implementation</param>
    public DesktopClientProxy(TppConnection connection, IAuditEventService auditService, IStoreDeviceIds keyStore, IMemoryCache cache, ILogger<DesktopClientProxy> logger)
    {
        _connection = connection;
        _auditService = auditService;
        _keyStore = keyStore;
        _cache = cache;
        _logger = logger;
    }

    /// <summary>
    /// Signal that the user has logged out of toolbar in some way.
    /// </summary>
    /// <param name="user">User logging out.</param>
    /// <param name="cancellationToken">Marker to stop async processing</param>
    /// <returns>Handle method call</returns>
    public async Task HandleUserLogoutAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Begin TPP processing logout event for `{User}`", user.Identity?.Name);

        // The wait happens before the try block, so a cancellation here throws before Release
        // could run. Taking the lock means the removal waits until any
        // GetOrganisationMetaDataAsync call that is filling the cache has stored its user. That
        // user is then removed and does not outlive the logout.
        await DesktopUserCacheSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            _cache.Remove(DesktopUserCacheKey);
        }
        finally
        {
            DesktopUserCacheSemaphore.Release();
        }

        _logger.LogDebug("End TPP processing logout event for `{User}`", user.Identity?.Name);
    }

    /// <summary>
    /// Returns the device ID for connectionData.ClientId, going to the desktop only on the first
    /// miss. For example, if the store holds {"A": "d1"}, a call for "A" returns "d1" with no
    /// request, and a call for "B" calls GetFunctions, caches B's ID, and persists both entries.
    /// </summary>
    internal virtual async Task<Result<string>> GetDeviceIdAsync(ToolbarUserPrincipal principalUser, SystmOneConnectionData connectionData, CancellationToken cancellationToken)
    {
        await DeviceIdSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // The store is read only once per instance. If the store returns no value, an empty
            // dictionary is used, so every ClientId starts as a miss.
            if (_cachedKeyIds is null)
            {
                var storedResult = await _keyStore.GetAsync(cancellationToken).ConfigureAwait(false);

                _cachedKeyIds = storedResult.HasValue
                    ? storedResult.Value
                    : new Dictionary<string, string>();
            }

            if (_cachedKeyIds.TryGetValue(connectionData.ClientId, out var cachedModuleDeviceId))
                return Result.Success(cachedModuleDeviceId);

            // Any failure from GetFunctions, including the audit-endpoint failure, is returned
            // without caching anything, so the next call tries again.
            var response = await GetFunctionsAsync(principalUser, connectionData, cancellationToken).ConfigureAwait(false);
            if (response.IsFailure)
                return response.ConvertFailure<string>();

            var moduleDeviceId = response.Value.DeviceId;
            // The whole dictionary is written back after each new entry, not just the added pair.
            // The in-memory entry is set before StoreAsync runs, so if storing throws, the ID
            // stays cached for this instance anyway.
            _cachedKeyIds[connectionData.ClientId] = moduleDeviceId;

            await _keyStore.StoreAsync(_cachedKeyIds, cancellationToken).ConfigureAwait(false);

            return moduleDeviceId;
        }
        finally
        {
            DeviceIdSemaphore.Release();
        }
    }

    /// <summary>
    /// Sends no device ID, because its purpose is to obtain one. The DeviceId on the response is
    /// what GetDeviceIdAsync caches.
    /// </summary>
    internal virtual async Task<Result<GetFunctionsResponseMessage>> GetFunctionsAsync(ToolbarUserPrincipal principalUser, SystmOneConnectionData connectionData, CancellationToken cancellationToken)
    {
        var message = new GetFunctionsRequestMessage(
            connectionData.ApiKey,
            connectionData.DeviceVersion,
            deviceId: null);

        return await this
            .SendRequestAsync(principalUser, message, connectionData, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// requestMessage is a ready-made XML body that UpdatePatientRecordRequestMessage wraps with
    /// the API key, device version and device ID. Null, empty or whitespace-only text is rejected
    /// before any device ID lookup.
    /// </summary>
    internal virtual async Task<Result> CreateNewEncounterAsync(ToolbarUserPrincipal principalUser, SystmOneConnectionData connectionData, string requestMessage, CancellationToken cancellationToken)
    {
        Guard.Against.NullOrWhiteSpace(requestMessage);

        var deviceIdResult = await GetDeviceIdAsync(principalUser, connectionData, cancellationToken)
            .ConfigureAwait(false);

        // A failed Result<string> converts implicitly to a non-generic Result that carries the
        // same error.
        if (deviceIdResult.IsFailure)
            return deviceIdResult;

        var result = await this.SendRequestAsync(
                principalUser,
                new UpdatePatientRecordRequestMessage(
                    requestMessage,
                    connectionData.ApiKey,
                    connectionData.DeviceVersion,
                    deviceIdResult.Value),
                connectionData,
                cancellationToken)
            .ConfigureAwait(false);

        if (result.IsFailure)
        {
            // Only a failed send is logged here; a failed device ID lookup above is returned
            // without logging.
            _logger.LogError(result.Error);
            return Result.Failure(result.Error);
        }

        return Result.Success();
    }

    /// <summary>
    /// The guard rejects only null, so an empty NHS number is still sent to the desktop. Unlike
    /// GetDesktopPatientAsync, a failed send does not come back as a failure.
    /// </summary>
    internal virtual async Task<FaultableQueryResult<DesktopPatient>> FindPatientByNhsNumberAsync(ToolbarUserPrincipal principalUser, SystmOneConnectionData connectionData, string nhsNumber, CancellationToken cancellationToken)
    {
        Guard.Against.Null(nhsNumber);

        _logger.LogDebug("Finding patient on TPP using NHS Number {NhsNumber}", nhsNumber);

        var deviceIdResult = await GetDeviceIdAsync(principalUser, connectionData, cancellationToken).ConfigureAwait(false);
        if (deviceIdResult.IsFailure)
            return FaultableQueryResult<DesktopPatient>.Failure(deviceIdResult.Error);

        var request = new GetPatientRequestMessage(nhsNumber, connectionData.ApiKey, connectionData.DeviceVersion, deviceIdResult.Value);
        var result = await this
            .SendRequestAsync(principalUser, request, connectionData, cancellationToken)
            .ConfigureAwait(false);

        _logger.LogDebug("Find patient call result successful: {Success}", result.IsSuccess);

        // The desktop answers an unknown NHS number with an error, and a parsed response always
        // holds a patient, so a failed lookup is reported as success with no value (not found).
        if (result.IsFailure)
        {
            _logger.LogInformation("Find patient call failed with error message: {0}", result.Error);
            return FaultableQueryResult<DesktopPatient>.SuccessNoValue();
        }
            

        return FaultableQueryResult<DesktopPatient>.Success(result.Value.Patient);
    }

    /// <summary>
    /// Looks up the patient by a local instance ID. Any send failure, such as an unknown ID or an
    /// unreachable desktop, is returned as a failure, not as "not found".
    /// </summary>
    internal virtual async Task<FaultableQueryResult<DesktopPatient>> GetDesktopPatientAsync(ToolbarUserPrincipal principalUser, SystmOneConnectionData connectionData, LocalPatientInstanceId patientId, CancellationToken cancellationToken)
    {
        Guard.Against.Null(patientId);

        var deviceIdResult = await GetDeviceIdAsync(principalUser, connectionData, cancellationToken).ConfigureAwait(false);
        if (deviceIdResult.IsFailure)
            return FaultableQueryResult<DesktopPatient>.Failure(deviceIdResult.Error);

        var request = new GetPatientRequestMessage(patientId, connectionData.ApiKey, connectionData.DeviceVersion, deviceIdResult.Value);

        var result = await this
            .SendRequestAsync(principalUser, request, connectionData, cancellationToken)
            .ConfigureAwait(false);

        _logger.LogDebug("Find patient call result successful: {Success}", result.IsSuccess);

        if (result.IsFailure)
        {
            _logger.LogError(result.Error);
            return FaultableQueryResult<DesktopPatient>.Failure(result.Error);
        }

        // An XmlException raised while reading Patient becomes a failure result instead of
        // escaping to the caller.
        try
        {
            var patient = result.Value.Patient;
            return FaultableQueryResult<DesktopPatient>.Success(patient);
        }
        catch (XmlException ex)
        {
            _logger.LogError(ex, $"Error parsing patient response returned from TPP as XML");
            return FaultableQueryResult<DesktopPatient>.Failure("Error parsing patient response returned from TPP as XML");
        }
    }

    /// <summary>
    /// There are three outcomes: failure when the device ID lookup or the send fails, success with
    /// an ID when the desktop reports a current patient, and success with no value when none is
    /// reported.
    /// </summary>
    internal virtual async Task<FaultableQueryResult<LocalPatientInstanceId>> GetCurrentActivityAsync(ToolbarUserPrincipal principalUser, SystmOneConnectionData connectionData, CancellationToken cancellationToken)
    {
        var deviceIdResult = await GetDeviceIdAsync(principalUser, connectionData, cancellationToken).ConfigureAwait(false);
        if (deviceIdResult.IsFailure)
            return FaultableQueryResult<LocalPatientInstanceId>.Failure(deviceIdResult.Error);

        var request = new GetCurrentActivityRequestMessage(connectionData.ApiKey, connectionData.DeviceVersion, deviceIdResult.Value);
        var result = await this
            .SendRequestAsync(principalUser, request, connectionData, cancellationToken)
            .ConfigureAwait(false);

        if (result.IsFailure)
            return FaultableQueryResult<LocalPatientInstanceId>.Failure(result.Error);

        if (result.Value.LocalPatientInstanceId is not null)
            return FaultableQueryResult<LocalPatientInstanceId>.Success(result.Value.LocalPatientInstanceId);

        return FaultableQueryResult<LocalPatientInstanceId>.SuccessNoValue();
    }

    internal virtual async Task<Result<DesktopUser>> GetOrganisationMetaDataAsync(ToolbarUserPrincipal principalUser, SystmOneConnectionData connectionData, CancellationToken cancellationToken)
    {
        // The first check runs without the lock, so cache hits never wait on the semaphore.
        if (_cache.Get<DesktopUser>(DesktopUserCacheKey) is { } cachedUser)
            return cachedUser;

        await DesktopUserCacheSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // This second check is needed because another caller may have filled the cache while
            // this one waited for the lock. Without it, both callers would send the metadata
            // request.
            if (_cache.Get<DesktopUser>(DesktopUserCacheKey) is { } user)
                return user;

            var deviceIdResult = await GetDeviceIdAsync(principalUser, connectionData, cancellationToken).ConfigureAwait(false);
            if (deviceIdResult.IsFailure)
                return deviceIdResult.ConvertFailure<DesktopUser>();

            var request = new GetOrganisationMetaDataRequestMessage(connectionData.ApiKey, connectionData.DeviceVersion, deviceIdResult.Value);
            var result = await this
                .SendRequestAsync(principalUser, request, connectionData, cancellationToken)
                .ConfigureAwait(false);

            if (result.IsFailure)
                return result.ConvertFailure<DesktopUser>();

            var desktopUser = result.Value.User;

            // The entry expires after connectionData.UserCacheLifetime, or earlier when
            // HandleUserLogoutAsync removes it. Failed calls return above, so failures are never
            // cached.
            _cache.Set(DesktopUserCacheKey, desktopUser, connectionData.UserCacheLifetime);

            return Result.Success(desktopUser);
        }
        finally
        {
            DesktopUserCacheSemaphore.Release();
        }
    }

    /// <summary>
    /// Runs a single TPP call in this order: write the start audit event, send the request, write
    /// the end audit event, then parse the response. If the start event cannot be saved, nothing is
    /// sent. If an end event cannot be saved, this is only logged.
    /// </summary>
    private async Task<Result<TResponse>> SendRequestAsync<TResponse>(ToolbarUserPrincipal principalUser, TppRequestMessage<TResponse> request, SystmOneConnectionData connectionData, CancellationToken cancellationToken)
        where TResponse : TppResponseMessage
    {
        // This masked form of the API key goes into both audit events in place of request.ApiKey.
        var apiKeyToUseInAudit = StringUtils.MaskStart(request.ApiKey, 4, '*');
        var userId = principalUser.LocalSystemUserIdentity?.UserName.Value ?? string.Empty;
        var requestContent = request.WriteXml();
        var requestStartTimestamp = DateTime.UtcNow;

        var dataItems = request.GetAuditItems();
        dataItems["gpSystemSupplier"] = "TPP";
        dataItems["interfaceName"] = "Client API";
        dataItems["apiCall"] = request.FunctionName;
        dataItems["deviceId"] = request.DeviceId ?? string.Empty;
        dataItems["deviceVersion"] = request.DeviceVersion;
        dataItems["apiKey"] = apiKeyToUseInAudit;
        dataItems["tppRequestUID"] = request.RequestUid;
        // The audit items record the display name of the root of the current trace, or an empty
        // string when no activity is running.
        dataItems["rootActivity"] = Activity.Current?.GetRootActivity()?.DisplayName ?? string.Empty;

        var requestStartedAuditMessage = new AuditEvent($"TPP {request.FunctionName} Start", $"Begin TPP {request.FunctionName} 1.0")
        {
            SuppliedId = userId,
            EventTimestamp = requestStartTimestamp,
        };
        requestStartedAuditMessage.MergeEventData(dataItems);

        try
        {
            await _auditService.SaveAsync(principalUser, requestStartedAuditMessage, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sending request started audit message");
            // The call is abandoned here, so TPP is never contacted without a start audit event on
            // record.
            return Result.Failure<TResponse>(Resources.Resources.ToolbarAuditEndpointUnavailable);
        }

        // StartActivity returns null when nothing listens to the source, which is why every later
        // use goes through "?.".
        using var activity = TppTelemetry.ActivitySource.StartActivity(request.FunctionName, ActivityKind.Client);

        var sendResult = await _connection.SendRequestAsync(requestContent, connectionData, cancellationToken).ConfigureAwait(false);

        activity?.SetTag("is_error", sendResult.IsFailure);
        // The activity is stopped before GetDurationMilliseconds is read further down.
        activity?.Stop();

        if (sendResult.IsFailure)
        {
            dataItems["exceptionMessage"] = sendResult.Error;
            // On this path the start event's request items are reused, and the duration is a
            // wall-clock TimeSpan string. The success path records activity milliseconds instead.
            dataItems["duration"] = (DateTime.UtcNow - requestStartTimestamp).ToString();

            // The correlation ID is copied from the start event so both events link to the same
            // call.
            var requestErroredAuditMessage = new AuditEvent($"TPP {request.FunctionName} End", $"Completed TPP {request.FunctionName} 1.0")
            {
                CorrelationId = requestStartedAuditMessage.CorrelationId,
                SuppliedId = userId,
            };
            requestErroredAuditMessage.MergeEventData(dataItems);

            try
            {
                await _auditService.SaveAsync(principalUser, requestErroredAuditMessage, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending request to audit record of TPP error response");
            }

            // A ProviderDisabled error becomes the unauthorised-access message. Any other error
            // uses its own message, or the fallback text when the error is null.
            return Result.Failure<TResponse>(sendResult.Error is { Type: TppConnection.ErrorType.ProviderDisabled }
                ? Resources.Resources.ToolbarAPIAccessUnauthorised
                : sendResult.Error?.Message ?? Resources.Resources.TppMessagingFallbackMessage);
        }

        // dataItems is replaced with the response's own audit items, so the request's items appear
        // in the end event only through the keys set again below.
        var responseMessage = request.CreateResponse(sendResult.Value);
        dataItems = responseMessage.GetAuditItems();
        dataItems["duration"] = activity?.GetDurationMilliseconds();
        dataItems["gpSystemSupplier"] = "TPP";
        dataItems["interfaceName"] = "Client API";
        dataItems["apiCall"] = request.FunctionName;
        // On success, the device ID recorded in the audit comes from the response, not the
        // request. For GetFunctions this is how the newly issued ID gets recorded.
        dataItems["deviceId"] = responseMessage.DeviceId;
        dataItems["deviceVersion"] = request.DeviceVersion;
        dataItems["apiKey"] = apiKeyToUseInAudit;
        dataItems["tppRequestUID"] = request.RequestUid;
        dataItems["rootActivity"] = Activity.Current?.GetRootActivity()?.DisplayName ?? string.Empty;

        var requestEndedAuditMessage = new AuditEvent($"TPP {request.FunctionName} End", $"Completed TPP {request.FunctionName} 1.0")
        {
            CorrelationId = requestStartedAuditMessage.CorrelationId,
            SuppliedId = userId,
        };
        requestEndedAuditMessage.MergeEventData(dataItems);

        try
        {
            await _auditService.SaveAsync(principalUser, requestEndedAuditMessage, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error sending request ended audit message");
        }

        // The parsed response converts implicitly to a successful Result<TResponse>.
        return responseMessage;
    }
}
