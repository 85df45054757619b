/*
 * Wraps each partner patient-access call in a pair of audit events. Each public method puts
 * identifying data into a dictionary: session, third-party identifier, machine client id,
 * thumbprint and organisation. It then passes that dictionary and a callback to
 * InvokePartnerApiAsync. That helper adds common fields, saves a Start event, runs the callback,
 * then saves an End event that carries the Start event's correlation id and whatever the callback
 * added. Each callback times the partner call with an activity, logs the call, converts the
 * outcome to an int and builds a typed result record.
 */
using Ardalis.GuardClauses;
using EM_PACC;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Auditing;
using Ixtarex.Toolbar.Client.Integration.Altatec.Domain;
using Ixtarex.Toolbar.Client.Registration.Storage;
using System.Diagnostics;

namespace Ixtarex.Toolbar.Client.Integration.Altatec.PartnerApi;

/// <summary>
/// Partner errors come back inside the result records rather than as exceptions. Anything thrown by
/// the partner call, the outcome conversion or an audit save leaves the method before the End event
/// is saved.
/// </summary>
public class AuditingPartnerApiFacade
{
    /// <summary>
    /// Only a sizing hint for the per-call data dictionaries; more entries than this still fit.
    /// </summary>
    private const int DefaultAuditDictionaryCapacity = 15;
    private readonly IPatientAccessALTATECWebV4_3 patientAccess;
    private readonly IAuditEventService auditService;
    /// <summary>
    /// Used only by GetCurrentUserAsync, to parse the user XML the partner returns.
    /// </summary>
    private readonly AltatecXmlReader xmlReader;
    private readonly ILogger<AuditingPartnerApiFacade> logger;

    public AuditingPartnerApiFacade(IPatientAccessALTATECWebV4_3 patientAccess, IAuditEventService auditService, AltatecXmlReader xmlReader, ILogger<AuditingPartnerApiFacade> logger)
    {
        this.patientAccess = patientAccess;
        this.auditService = auditService;
        this.xmlReader = xmlReader;
        this.logger = logger;
    }

    /// <summary>
    /// Searches the partner for patients matching matchTerm within the session. The raw matches
    /// object is passed through in the result untouched. Only the call result, error and outcome
    /// are added to the audit data.
    /// </summary>
    public virtual async Task<MatchedPatientResult> GetMatchedPatientAsync(ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials, AltatecSession session, string matchTerm, CancellationToken cancellationToken)
    {
        var eventDataItems = new Dictionary<string, object>
        {
            { "sessionId", session.SessionId },
            { "matchTerm", matchTerm },
            { "thirdPartyIdentifier", session.Context.ThirdPartyIdentifier! },
            { "machineRegisteredClientId", machineCredentials.ClientId },
            { "machineRegisteredThumbprint", machineCredentials.KeyPair.GetThumbprint() },
            { "machineRegisteredOrganisation", machineCredentials.OrganisationId }
        };
        var result = await this.InvokePartnerApiAsync<MatchedPatientResult>(
            principalUser,
            nameof(IPatientAccessALTATECWebV4_3.GetMatchedPatient),
            eventDataItems,
            auditItems =>
            {
                using Activity? instrumentActivity = AltatecTelemetry.ActivitySource.StartActivity(nameof(patientAccess.GetMatchedPatient), ActivityKind.Client);
                // The partner call is synchronous and reports through out parameters; matches,
                // error and outcome all arrive as untyped objects.
                var callResult = patientAccess.GetMatchedPatient(session.SessionId, matchTerm, out object matches, out object error, out object outcome);

                // Stopping here fixes the duration before it is logged and audited; the later
                // disposal by the using does not change it.
                instrumentActivity?.Stop();
                LogPartnerApiCallDuration(nameof(patientAccess.GetMatchedPatient), instrumentActivity);
                LogPartnerApiCallResult(nameof(patientAccess.GetMatchedPatient), callResult, outcome, error);

                // The outcome may come back as a string or as a boxed int; ReadAsInt32 turns
                // either into an int, so "1" becomes 1.
                var outcomeCode = ReadAsInt32(outcome);

                // StartActivity returns null when nothing listens to the source. In that case
                // LogPartnerApiCallDuration skips logging, and the audited duration is whatever
                // the extension yields for null.
                auditItems.Add("duration", instrumentActivity.GetDurationMilliseconds());
                // These items are added after the Start event has been saved, so they belong to
                // the data merged into the End event.
                auditItems.Add("callResult", callResult.ToString() ?? string.Empty);
                auditItems.Add("error", error?.ToString() ?? string.Empty);
                auditItems.Add("outcome", outcomeCode.ToString());
                return new(callResult, matches, error?.ToString(), outcomeCode);
            },
            cancellationToken
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Files an XML record against patientId, with an optional attachment path. accessPassword is
    /// passed to the partner but is never placed in the audit data.
    /// </summary>
    public virtual async Task<FileRecordResult> FileRecordAsync(ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials, AltatecSession session, string accessPassword, string patientId, string xml, string? attachmentPath, CancellationToken cancellationToken)
    {
        // attachmentPath may be null; the null-forgiving operator only quiets the compiler, so
        // both this audit entry and the partner argument can hold null.
        var eventDataItems = new Dictionary<string, object>(DefaultAuditDictionaryCapacity)
        {
            { "sessionId", session.SessionId },
            { "patientId", patientId },
            { "attachmentPath", attachmentPath! },
            { "thirdPartyIdentifier", session.Context.ThirdPartyIdentifier! },
            { "machineRegisteredClientId", machineCredentials.ClientId },
            { "machineRegisteredThumbprint", machineCredentials.KeyPair.GetThumbprint() },
            { "machineRegisteredOrganisation", machineCredentials.OrganisationId }
        };
        var result = await this.InvokePartnerApiAsync<FileRecordResult>(
            principalUser,
            nameof(IPatientAccessALTATECWebV4_3.FileRecord),
            eventDataItems,
            auditItems =>
            {
                // The whole import XML is written only when Debug logging is on.
                logger.LogDebug("Attempting to file record for patientID {PatientId} with attachmentPath {AttachmentPath}:\n{ImportXml}", patientId, attachmentPath, xml);

                using var instrumentActivity = AltatecTelemetry.ActivitySource.StartActivity(nameof(IPatientAccessALTATECWebV4_3.FileRecord), ActivityKind.Client);
                var callResult = patientAccess.FileRecord(session.SessionId, accessPassword, patientId, xml, attachmentPath!, out var error, out var outcome);


                instrumentActivity?.Stop();
                LogPartnerApiCallDuration(nameof(patientAccess.FileRecord), instrumentActivity);
                LogPartnerApiCallResult(nameof(patientAccess.FileRecord), callResult, outcome, error);

                var outcomeCode = ReadAsInt32(outcome);

                auditItems.Add("duration", instrumentActivity.GetDurationMilliseconds());
                auditItems.Add("callResult", callResult.ToString() ?? string.Empty);
                auditItems.Add("error", error?.ToString() ?? string.Empty);
                auditItems.Add("outcome", outcomeCode.ToString());

                // This call has no response payload, so the result holds only the call result,
                // error text and outcome.
                return new(callResult, error?.ToString(), outcomeCode);

            },
            cancellationToken
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Asks the partner which user is signed in to the session. An outcome of 1 counts as "user
    /// found", and only in that case is the response parsed as user XML.
    /// </summary>
    public virtual async Task<GetUserDetailsResult> GetCurrentUserAsync(ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials, AltatecSession session, CancellationToken cancellationToken)
    {
        var eventDataItems = new Dictionary<string, object>(DefaultAuditDictionaryCapacity)
        {
            { "sessionId", session.SessionId },
            { "thirdPartyIdentifier", session.Context.ThirdPartyIdentifier! },
            { "machineRegisteredClientId", machineCredentials.ClientId },
            { "machineRegisteredThumbprint", machineCredentials.KeyPair.GetThumbprint() },
            { "machineRegisteredOrganisation", machineCredentials.OrganisationId }
        };

        var result = await this.InvokePartnerApiAsync<GetUserDetailsResult>(
            principalUser,
            nameof(IPatientAccessALTATECWebV4_3.GetCurrentUser),
            eventDataItems,
            auditItems =>
            {
                using Activity? instrumentActivity = AltatecTelemetry.ActivitySource.StartActivity(nameof(patientAccess.GetCurrentUser), ActivityKind.Client);
                var callResult = patientAccess.GetCurrentUser(session.SessionId, out object response, out object error, out object outcome);

                instrumentActivity?.Stop();
                LogPartnerApiCallDuration(nameof(patientAccess.GetCurrentUser), instrumentActivity);
                LogPartnerApiCallResult(nameof(patientAccess.GetCurrentUser), callResult, outcome, error);

                var outcomeCode = ReadAsInt32(outcome);

                auditItems.Add("duration", instrumentActivity.GetDurationMilliseconds());
                auditItems.Add("callResult", callResult?.ToString()!);
                auditItems.Add("error", error?.ToString()!);
                auditItems.Add("outcome", outcomeCode.ToString());
                // The audited value is "True" only for outcome 1; for example, outcome 0 audits
                // "False".
                auditItems.Add("userFound", (outcomeCode == 1).ToString());


                // For any outcome other than 1, the raw response is returned without being parsed.
                if (outcomeCode != 1)
                {
                    return new(callResult, response, error?.ToString()!, outcomeCode);
                }

                // When the outcome is 1, the response must be a string, because the cast throws
                // for any other type. The parsed user's id and name parts then go into the End
                // event.
                if (xmlReader.ReadUserXml((string)response!).TryGetValue(out var user))
                {
                    auditItems.Add("userId", user.UserId);
                    // Name parts are optional; GetValueOrDefault stores the type's default for a
                    // part that is missing.
                    auditItems.Add("userTitle", user.Title.GetValueOrDefault());
                    auditItems.Add("userFirstNames", user.FirstName.GetValueOrDefault());
                    auditItems.Add("userLastName", user.LastName.GetValueOrDefault());
                    return new(callResult, response, error?.ToString(), outcomeCode);
                }
                // A parse failure is reported in the result as outcome 3 with a fixed message. The
                // audit data keeps the partner's own outcome, which was added earlier.
                return new(callResult, response, "Unable to parse the user XML from ALTATEC", 3);
            },
            cancellationToken
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Fetches demographics for a patient by integer number. The number is audited as patientId
    /// text, and the response object is returned unparsed.
    /// </summary>
    public virtual async Task<GetPatientDemographicsResult> GetPatientDemographicsAsync(ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials, AltatecSession session, int number, CancellationToken cancellationToken)
    {
        var eventDataItems = new Dictionary<string, object>(DefaultAuditDictionaryCapacity)
        {
            { "sessionId", session.SessionId },
            { "patientId", number.ToString() },
            { "thirdPartyIdentifier", session.Context.ThirdPartyIdentifier! },
            { "machineRegisteredClientId", machineCredentials.ClientId },
            { "machineRegisteredThumbprint", machineCredentials.KeyPair.GetThumbprint() },
            { "machineRegisteredOrganisation", machineCredentials.OrganisationId }
        };

        var result = await this.InvokePartnerApiAsync<GetPatientDemographicsResult>(
            principalUser,
            nameof(IPatientAccessALTATECWebV4_3.GetPatientDemographics),
            eventDataItems,
            auditItems =>
            {
                using Activity? instrumentActivity = AltatecTelemetry.ActivitySource.StartActivity(nameof(patientAccess.GetPatientDemographics), ActivityKind.Client);
                var callResult = patientAccess.GetPatientDemographics(session.SessionId, number, out object response, out object error, out object outcome);

                instrumentActivity?.Stop();
                LogPartnerApiCallDuration(nameof(patientAccess.GetPatientDemographics), instrumentActivity);
                LogPartnerApiCallResult(nameof(patientAccess.GetPatientDemographics), callResult, outcome, error);

                var outcomeCode = ReadAsInt32(outcome);

                auditItems.Add("duration", instrumentActivity.GetDurationMilliseconds());
                auditItems.Add("callResult", callResult?.ToString()!);
                auditItems.Add("error", error?.ToString()!);
                auditItems.Add("outcome", outcomeCode.ToString());
                // matchFound follows the same rule as userFound: "True" only for outcome 1.
                auditItems.Add("matchFound", (outcomeCode == 1).ToString());

                return new(callResult, response, error?.ToString()!, outcomeCode);
            },
            cancellationToken
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Reads the patient currently selected in the session. The id comes back as an int out
    /// parameter and is audited whatever the outcome.
    /// </summary>
    public virtual async Task<GetCurrentPatientIdResult> GetCurrentPatientIDAsync(ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials, AltatecSession session, CancellationToken cancellationToken)
    {
        var eventDataItems = new Dictionary<string, object>(DefaultAuditDictionaryCapacity)
        {
            { "sessionId", session.SessionId },
            { "thirdPartyIdentifier", session.Context.ThirdPartyIdentifier! },
            { "machineRegisteredClientId", machineCredentials.ClientId },
            { "machineRegisteredThumbprint", machineCredentials.KeyPair.GetThumbprint() },
            { "machineRegisteredOrganisation", machineCredentials.OrganisationId }
        };

        var result = await this.InvokePartnerApiAsync<GetCurrentPatientIdResult>(
            principalUser,
            nameof(IPatientAccessALTATECWebV4_3.GetCurrentPatientID),
            eventDataItems,
            auditItems =>
            {
                using Activity? instrumentActivity = AltatecTelemetry.ActivitySource.StartActivity(nameof(patientAccess.GetCurrentPatientID), ActivityKind.Client);
                var callResult = patientAccess.GetCurrentPatientID(session.SessionId, out int patientId, out object error, out object outcome);

                instrumentActivity?.Stop();
                LogPartnerApiCallDuration(nameof(patientAccess.GetCurrentPatientID), instrumentActivity);
                LogPartnerApiCallResult(nameof(patientAccess.GetCurrentPatientID), callResult, outcome, error);

                var outcomeCode = ReadAsInt32(outcome);

                auditItems.Add("duration", instrumentActivity.GetDurationMilliseconds());
                auditItems.Add("callResult", callResult?.ToString()!);
                auditItems.Add("error", error?.ToString()!);
                auditItems.Add("outcome", outcomeCode.ToString());
                auditItems.Add("patientId", patientId.ToString());
                auditItems.Add("matchFound", (outcomeCode == 1).ToString());

                return new(callResult, patientId, error?.ToString()!, outcomeCode);
            },
            cancellationToken
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Opens a partner session instead of using one, so it takes a ThirdPartyContext rather than an
    /// AltatecSession. The new session id is returned as text, and cdb, product name, version and
    /// login id are passed through as objects.
    /// </summary>
    public virtual async Task<InitializeWithIdResult> InitializeWithIDAsync(ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials, ThirdPartyContext thirdPartyContext, int applicationType, string address, string uci, string volumeGroup, string databaseName, string supplierId, CancellationToken cancellationToken)
    {
        var eventDataItems = new Dictionary<string, object>(DefaultAuditDictionaryCapacity)
        {
            { "applicationType", applicationType.ToString() },
            { "altatecHostIPAddress", address },
            { "uci", uci },
            { "volumeGroup", volumeGroup },
            { "databaseName", databaseName },
            { "supplierId", supplierId },
            { "thirdPartyIdentifier", thirdPartyContext.ThirdPartyIdentifier! },
            { "machineRegisteredClientId", machineCredentials.ClientId },
            { "machineRegisteredThumbprint", machineCredentials.KeyPair.GetThumbprint() },
            { "machineRegisteredOrganisation", machineCredentials.OrganisationId }
        };

        var result = await this.InvokePartnerApiAsync<InitializeWithIdResult>(
            principalUser,
            nameof(IPatientAccessALTATECWebV4_3.InitializeWithID),
            eventDataItems,
            auditItems =>
            {
                using var instrumentActivity = AltatecTelemetry.ActivitySource.StartActivity(nameof(patientAccess.InitializeWithID), ActivityKind.Client);
                // Every detail of the new session, including its id, arrives as an untyped out
                // value.
                var callResult = patientAccess.InitializeWithID(applicationType, address, uci, volumeGroup, databaseName, supplierId, out object cdb, out object productName, out object version, out object loginId, out object error, out object outcome, out object sessionId);


                instrumentActivity?.Stop();
                LogPartnerApiCallDuration(nameof(patientAccess.InitializeWithID), instrumentActivity);
                LogPartnerApiCallResult(nameof(patientAccess.InitializeWithID), callResult, outcome, error);

                var outcomeCode = ReadAsInt32(outcome);
                 
                auditItems.Add("duration", instrumentActivity.GetDurationMilliseconds());
                auditItems.Add("callResult", callResult?.ToString()!);
                auditItems.Add("error", error?.ToString()!);
                auditItems.Add("outcome", outcomeCode.ToString());
                // The session id exists only after the call, so it appears in the End event and
                // not in the Start event.
                auditItems.Add("sessionId", sessionId?.ToString()!);

                // A null session id or error becomes null in the result, despite the
                // null-forgiving operator.
                return new(callResult, cdb, productName, version, loginId, sessionId?.ToString()!, error?.ToString()!, outcomeCode);
            },
            cancellationToken
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Fetches organisation data for the session and returns the response unparsed.
    /// </summary>
    public virtual async Task<GetOrganisationV2Result> GetOrganisationV2Async(ToolbarUserPrincipal principalUser, MachineCredentials machineCredentials, AltatecSession session, CancellationToken cancellationToken)
    {
        var eventDataItems = new Dictionary<string, object>(DefaultAuditDictionaryCapacity)
        {
            { "sessionId", session.SessionId },
            { "thirdPartyIdentifier", session.Context.ThirdPartyIdentifier! },
            { "machineRegisteredClientId", machineCredentials.ClientId },
            { "machineRegisteredThumbprint", machineCredentials.KeyPair.GetThumbprint() },
            { "machineRegisteredOrganisation", machineCredentials.OrganisationId }
        };

        var result = await this.InvokePartnerApiAsync<GetOrganisationV2Result>(
            principalUser,
            nameof(IPatientAccessALTATECWebV4_3.GetOrganisationV2),
            eventDataItems,
            auditItems =>
            {
                using Activity? instrumentActivity = AltatecTelemetry.ActivitySource.StartActivity(nameof(patientAccess.GetOrganisationV2), ActivityKind.Client);
                var callResult = patientAccess.GetOrganisationV2(session.SessionId, out object response, out object error, out object outcome);

                instrumentActivity?.Stop();
                // This call does not pass through LogPartnerApiCallResult, so an error here is
                // audited but not logged as an error.
                LogPartnerApiCallDuration(nameof(patientAccess.GetOrganisationV2), instrumentActivity);
                var outcomeCode = ReadAsInt32(outcome);


                auditItems.Add("duration", instrumentActivity.GetDurationMilliseconds());
                auditItems.Add("callResult", callResult?.ToString()!);
                auditItems.Add("error", error?.ToString()!);
                auditItems.Add("outcome", outcomeCode.ToString());

                return new(callResult, response, error?.ToString()!, outcomeCode);
            },
            cancellationToken
        ).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Runs one audited partner call. Common fields and the caller's items are merged into a fresh
    /// dictionary, and a Start event is saved. The callback then runs on the calling thread and may
    /// add items, after which an End event is saved from the same dictionary. The cancellation
    /// token reaches only the two audit saves, so the partner call itself is not cancelled by it.
    /// </summary>
    private async Task<T> InvokePartnerApiAsync<T>(ToolbarUserPrincipal user, string functionName, Dictionary<string, object> auditDataItems, Func<Dictionary<string, object>, T> callback, CancellationToken cancellationToken)
    {
        var userId = ReadUserIdFromToolbarUserPrincipal(user);
        var eventDataItems = new Dictionary<string, object>
        {
            { "interfaceName", "PatientAccessALTATECWebV4_3" },
            { "apiCall", functionName },
            { "gpSystemSupplier", "ALTATEC" },
            { "rootActivity", Activity.Current?.GetRootActivity()?.DisplayName ?? string.Empty }
        };

        foreach (var dataItem in auditDataItems)
        {
            // Add throws ArgumentException if a caller's key repeats one of the four common keys,
            // so the public methods must avoid those names.
            eventDataItems.Add(dataItem.Key, dataItem.Value);
        }

        var startAuditEvent = CreateStartAuditEvent(functionName, userId, eventDataItems);
        // The Start event is saved before the partner is contacted; if this save fails or is
        // cancelled, the partner is never called.
        await this.auditService.SaveAsync(user, startAuditEvent, cancellationToken).ConfigureAwait(false);

        // The callback runs synchronously. If it throws, no End event is saved and the exception
        // reaches the caller.
        var result = callback.Invoke(eventDataItems);

        // The End event reuses the same dictionary, so it carries the common fields, the caller's
        // items and everything the callback added.
        var endAuditEvent = CreateEndAuditEvent(startAuditEvent, functionName, userId, eventDataItems);
        await this.auditService.SaveAsync(user, endAuditEvent, cancellationToken).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// The End event copies this event's CorrelationId, which is what pairs the two in the audit
    /// trail.
    /// </summary>
    private static AuditEvent CreateStartAuditEvent(string partnerApiFunctionName, string userId, Dictionary<string, object> dataItems)
    {
        var auditEvent = new AuditEvent($"ALTATEC {partnerApiFunctionName} Start", $"Begin ALTATEC Web {partnerApiFunctionName}")
        {
            SuppliedId = userId
        };
        auditEvent.MergeEventData(dataItems);
        return auditEvent;
    }

    private static AuditEvent CreateEndAuditEvent(AuditEvent startEvent, string partnerApiFunctionName, string userId, Dictionary<string, object> dataItems)
    {
        var auditEvent = new AuditEvent($"ALTATEC {partnerApiFunctionName} End", $"Completed ALTATEC Web {partnerApiFunctionName}")
        {
            CorrelationId = startEvent.CorrelationId,
            SuppliedId = userId
        };
        auditEvent.MergeEventData(dataItems);
        return auditEvent;
    }

    /// <summary>
    /// Skips building the message when Information logging is off or when no activity was started.
    /// </summary>
    private void LogPartnerApiCallDuration(string functionName, Activity? activity)
    {
        if (activity != null && this.logger.IsEnabled(LogLevel.Information))
        {
            this.logger.LogInformation("Partner API Call Duration Log {FunctionName} took {Duration}ms", functionName, activity.GetDurationMilliseconds());
        }
    }

    /// <summary>
    /// The level depends only on the error text: empty or whitespace gives Information, anything
    /// else gives Error, whatever the outcome. For example, a null error with outcome 0 still logs
    /// at Information.
    /// </summary>
    private void LogPartnerApiCallResult(string functionName, object result, object outcome, object error)
    {
        var errorString = error?.ToString();
        var logLevel = string.IsNullOrWhiteSpace(errorString) ? LogLevel.Information : LogLevel.Error;
        this.logger.Log(logLevel, "Partner API Call `{FunctionName}` result was `{Result}`, outcome was `{Outcome}`, error was `{Error}`", functionName, result, outcome, errorString);
    }

    /// <summary>
    /// Accepts numeric text or a boxed int, so "2" gives 2. int.Parse throws on non-numeric text,
    /// and the unboxing cast throws on null or on any other type.
    /// </summary>
    private static int ReadAsInt32(object value)
    {
        return value is string ? int.Parse((string)value) : (int)value;
    }

    /// <summary>
    /// Returns an empty string when the principal has no local system identity, so the audit
    /// SuppliedId is then empty rather than null.
    /// </summary>
    private static string ReadUserIdFromToolbarUserPrincipal(ToolbarUserPrincipal user)
    {
        var identity = user.LocalSystemUserIdentity;
        return identity == null ? string.Empty : identity.UserName.Value;
    }
}
