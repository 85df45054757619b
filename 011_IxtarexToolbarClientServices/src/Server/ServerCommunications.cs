/*
 * Wraps the toolbar server's HTTP API in typed calls that report failure through Result values or
 * launch outcomes, rather than throwing for bad status codes, transport errors, unreadable JSON or
 * cancellation. Every request goes through SendRequestAsync, which has ApiAccessTokenProvider add
 * credentials for the given principal before a factory-made HttpClient sends it, and hands the
 * undisposed response back to the caller. Most reads go through GetDataAsync and status-only calls
 * through SendQueryAsync. The widget launch, widget alert, message status and attachment calls
 * build their own requests and handle their own errors. Local user and patient models are mapped
 * to server payload models before being posted, and signing keys are held in the memory cache for
 * a configured duration.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;

namespace Ixtarex.Toolbar.Client.Services.Server;

public class ServerCommunications : IServerCommunications {


    /// <summary>
    /// Shared by GetDataAsync, the launch URL read and problem details parsing so response property
    /// names match whatever their letter case; the widget alert response is read without these
    /// options.
    /// </summary>
    private static readonly JsonSerializerOptions ResponseReadingOptions = new JsonSerializerOptions
                                                                               {
                                                                                   PropertyNameCaseInsensitive = true
                                                                               };


    private readonly IHttpClientFactory _clientFactory;
    private readonly ApiAccessTokenProvider _accessTokenProvider;
    /// <summary>
    /// Used only for the signing key collection, stored under the key "api/v1/public-keys".
    /// </summary>
    private readonly IMemoryCache _memoryCache;
    /// <summary>
    /// Read through CurrentValue each time keys are cached, so a changed duration takes effect from
    /// the next cache fill.
    /// </summary>
    private readonly IOptionsMonitor<ServerCacheConfiguration> _cacheOptions;
    private readonly ILogger<ServerCommunications> _logger;

    private const string GetInstantMessagingAccessCodePath = "/api/v1/messages/instant/access/code";
    /// <summary>
    /// Identical to the list path below; revoke appends the application identifier as an extra
    /// segment and sends DELETE instead of GET.
    /// </summary>
    private const string RevokeInstantMessagingApplicationTokenPath = "/api/v1/messages/instant/access";
    private const string GetInstantMessagingApplicationsPath = "/api/v1/messages/instant/access";
    private const string GetInstantMessagesPath = "/api/v1/messages/instant";

    private const string ProblemDetailsContentType = "application/problem+json";
    /// <summary>
    /// A 400 response counts as a blocked widget only when its problem details carry exactly this
    /// title together with the type below.
    /// </summary>
    private const string WidgetBlockedProblemDetailsTitle = "Widget Blocked Error";
    private const string WidgetBlockedProblemDetailsType = "https://docs.vendor.example/toolbar/articles/error-types/api/v1/widget-blocked-error.html";
    
    /// <summary>
    /// Only stores the dependencies; no request is made until one of the methods is called.
    /// </summary>
    public ServerCommunications(IHttpClientFactory clientFactory,
                                ApiAccessTokenProvider accessTokenProvider,
                                IMemoryCache memoryCache,
                                IOptionsMonitor<ServerCacheConfiguration> cacheOptions,
                                ILogger<ServerCommunications> logger) {
        _clientFactory = clientFactory;
        _accessTokenProvider = accessTokenProvider;
        _memoryCache = memoryCache;
        _cacheOptions = cacheOptions;
        _logger = logger;
    }

    public async Task<Result<GetWidgetsResponse>> GetWidgetsAsync(ToolbarUserPrincipal identity, CancellationToken cancellationToken) {
        // A GET whose body is read as GetWidgetsResponse; status, parse and transport failures
        // become Result failures inside GetDataAsync.
        return await GetDataAsync<GetWidgetsResponse>(identity, "api/v1/widgets", cancellationToken).ConfigureAwait(false);
    }

    public async Task<GetWidgetLaunchUrlOutcome> GetWidgetLaunchUrlAsync(ToolbarUserPrincipal identity, WidgetId widgetId, Maybe<LocalPatientInstance> subject, CancellationToken cancellationToken) {
        Guard.Against.Null(identity);
        Guard.Against.Null(widgetId);

        // A principal without a local system user identity, or an empty subject, gives a null user
        // or patient in the payload rather than an error.
        var userPayload = CreateServerPayloadModel(identity.LocalSystemUserIdentity);
        var patientPayload = CreateServerPayloadModel(subject);
        try {
            
            var payload = new GetWidgetLaunchUrlRequest(widgetId.Value, userPayload, patientPayload);
            
            using var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/widgets/get-launch-url") {
                Content = JsonContent.Create(payload)
            };
            using var response = await SendRequestAsync(request, identity, cancellationToken).ConfigureAwait(false);

            // A failed response's body is only looked at to tell a blocked widget apart from any
            // other failure. If that body claims the problem+json type but is malformed, the
            // JsonException is caught below and the outcome is ExceptionEncountered.
            if (!response.IsSuccessStatusCode) {
                var isWidgetBlocked = await IsWidgetBlockedAsync(response, cancellationToken).ConfigureAwait(false);
                
                if (isWidgetBlocked) {
                    _logger.LogDebug("Widget having id {widgetId} could not be launched, as is blocked", widgetId.Value);
                    return GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.WidgetBlockedByOrganisationPreference);
                }
                
                return GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.FailureStatusCode, $"A request to the server failed with response code {response.StatusCode}");
            }

            // A body that fails to parse throws JsonException, which is caught below.
            var result = await response.Content.ReadFromJsonAsync<GetWidgetLaunchUrlResponse>(ResponseReadingOptions, cancellationToken).ConfigureAwait(false);

            // ReadFromJsonAsync returns null when the body is the JSON literal null, so that case
            // gets its own NullResponse reason instead of an exception.
            if (result == null) {
                _logger.LogError("The request to {Url} resulted in a response that could not be read", "api/v1/widgets/get-launch-url");
                return GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.NullResponse, "Failed to read response from server");
            }
            
            return GetWidgetLaunchUrlOutcome.CreateSuccessOutcome(result.LaunchUrl);
        }
        catch (HttpRequestException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in an error when sending the request", "api/v1/widgets/get-launch-url");
            return GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.ExceptionEncountered, ex.Message);
        }
        catch (JsonException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in a response that could not be parsed into the expected JSON representation", "api/v1/widgets/get-launch-url");
            return GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.ExceptionEncountered, ex.Message);
        }
        catch (OperationCanceledException ex) {
            _logger.LogError(ex, "The request to {Url} failed to complete within the permitted time frame", "api/v1/widgets/get-launch-url");
            return GetWidgetLaunchUrlOutcome.CreateFailureOutcome(GetWidgetLaunchUrlFailureReason.TimedOut, ex.Message);
        }
    }

    /// <summary>
    /// Creates a JSON serializable model that closely represents the provided local system user identity model.
    /// </summary>
    /// <param name="identity">A local system user identity instance.</param>
    /// <returns>The server payload model if the provided input was non-empty. Otherwise <see langword="null"/> is returned</returns>
    internal static User? CreateServerPayloadModel(Maybe<LocalSystemUserIdentity> identity) {

        if (identity.HasNoValue) {
            return null;
        }

        var domainModel = identity.Value;
        // The name is first and last name joined by a space, then trimmed, so a missing part
        // leaves no stray space and two missing parts give an empty string. The user name and
        // organisation identifier, type and name are read without checks, so they must be present.
        var serverModel = new User {
            Sub = domainModel.UserName.Value,
            Name = $"{domainModel.FirstName.GetValueOrDefault()} {domainModel.LastName.GetValueOrDefault()}".Trim(),
            OrgId = domainModel.Organisation.Identifier.Value,
            OrgIdType = domainModel.Organisation.Identifier.IdentifierType.Value,
            OrgName = domainModel.Organisation.Name.Value,
        };

        return serverModel;
    }
    
    /// <summary>
    /// Creates a JSON serializable model that closely represents the provided patient model.
    /// </summary>
    /// <param name="domainModel">An patient instance.</param>
    /// <returns>The server payload model if the provided input was non-empty. Otherwise <see langword="null"/> is returned</returns>
    internal static Patient? CreateServerPayloadModel(Maybe<LocalPatientInstance> domainModel) {
        if (domainModel.HasNoValue) {
            return null;
        }

        var value = domainModel.Value;

        // Only the first external identifier of the NhsNumber type is used; with none, both Sub
        // and SubType stay null.
        var nhsNumber = value.ExternalIdentifiers.FirstOrDefault(id => id.Type == ExternalPatientIdentifierType.NhsNumber)?.Value;
        
        // Dates are written as yyyy-MM-dd, so a birth date of 7 March 1990 becomes "1990-03-07".
        // Address lines are joined with ", ", so lines "1 High St" and "Leeds" become "1 High St,
        // Leeds". Optional parts with no value become null.
        var serverModel = new Patient {
            Address = string.Join(", ", value.AddressLines.Select(a => a.Value)),
            Name = string.Join(" ", value.FirstName.GetValueOrDefault(), value.LastName.GetValueOrDefault()),
            PostalCode = value.PostalCode.GetValueOrDefault()?.Value,
            Gender = value.Gender.HasValue ? value.Gender.ToString() : null,
            FamilyName = value.LastName.GetValueOrDefault()?.Value,
            BirthDate = value.DateOfBirth.GetValueOrDefault()?.Value.ToString("yyyy-MM-dd"),
            DeceasedDate = value.DateOfDeath.GetValueOrDefault()?.Value.ToString("yyyy-MM-dd"),
            Email = value.Email.GetValueOrDefault()?.Value,
            GivenName = value.FirstName.GetValueOrDefault()?.Value,
            PhoneNumber = value.Phone.GetValueOrDefault()?.Value,
            Sub = nhsNumber,
            SubType = string.IsNullOrWhiteSpace(nhsNumber) ? null : "VerifiedNhsNumber"
        };

        return serverModel;
    }

    public async Task<Result<PendingMessageResponse>> GetMessagesAsync(ToolbarUserPrincipal identity, CancellationToken cancellationToken) {
        // A GET read as PendingMessageResponse through GetDataAsync.
        return await GetDataAsync<PendingMessageResponse>(identity, "api/v1/messages/all-pending", cancellationToken).ConfigureAwait(false);
    }

    public Task<Result<PendingMessage>> GetMessageByIdAsync(ToolbarUserPrincipal identity, string messageId, CancellationToken cancellationToken) {
        // messageId is inserted into the path exactly as given, and the task from GetDataAsync is
        // returned directly without an await.
        return GetDataAsync<PendingMessage>(identity, $"api/v1/messages/{messageId}", cancellationToken);
    }

    public async Task<Result> DownloadMessageAttachmentAsync(ToolbarUserPrincipal identity, MessageId messageId, AttachmentId attachmentId, Stream targetStream, CancellationToken cancellationToken) {
        
        Guard.Against.Null(identity);
        Guard.Against.Null(messageId);
        Guard.Against.Null(attachmentId);
        Guard.Against.Null(targetStream);
        // Checked before any request so a read-only target throws straight away, not after the
        // server has been called.
        Guard.Against.InvalidInput(targetStream, nameof(targetStream), stream => stream.CanWrite, "The provided target stream must be in a writable state");

        var url = $"api/v1/messages/{messageId.Value}/attachments/{attachmentId.Value}";
        
        try {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            using var response = await SendRequestAsync(request, identity, cancellationToken).ConfigureAwait(false);

            // On a non-success status the body is not read, and nothing is written to the target
            // stream.
            if (!response.IsSuccessStatusCode) {
                return Result.Failure($"A request to the server failed with response code {response.StatusCode}");
            }

            // We do not need to dispose this stream here, since the stream out lives the scope of this method. Disposal of the stream will be handled by the provider of the target stream
            var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);

            // Bytes are written from the target's current position onward. The response is
            // disposed when this method returns, so the whole copy has to finish here.
            await responseStream.CopyToAsync(targetStream, cancellationToken).ConfigureAwait(false);

            return Result.Success();
        }
        catch (HttpRequestException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in an error when sending the request", url);
            return Result.Failure(ex.Message);
        }
        catch (OperationCanceledException ex) {
            _logger.LogError(ex, "The request to {Url} failed to complete within the permitted time frame", url);
            return Result.Failure(ex.Message);
        }
    }

    public async Task<Result> SetMessageStatusAsync(ToolbarUserPrincipal identity, SetMessageStatusRequest setMessageStatusRequest, CancellationToken cancellationToken) {
        
        Guard.Against.Null(identity);
        Guard.Against.Null(setMessageStatusRequest);

        var url = $"api/v1/messages/{setMessageStatusRequest.MessageId}/status";
        // Status goes out as its text form in upper case, so a value that prints as Read is sent
        // as "READ". A missing comment or SubStatus is sent as JSON null, because the default
        // content options keep null properties.
        var payload = new {
            status = setMessageStatusRequest.Status.ToString().ToUpper(),
            comment = setMessageStatusRequest.Comment,
            subStatus = setMessageStatusRequest.SubStatus?.ToString()
        };
        
        try {
            using var request = new HttpRequestMessage(HttpMethod.Post, url) {
                Content = JsonContent.Create(payload)
            };
            using var response = await SendRequestAsync(request, identity, cancellationToken).ConfigureAwait(false);
            
            // Only the status code decides the result; the response body is never read.
            return response.IsSuccessStatusCode ? Result.Success() : Result.Failure($"A request to the server failed with response code {response.StatusCode}");
        }
        catch (HttpRequestException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in an error when sending the request", url);
            return Result.Failure(ex.Message);
        }
        catch (OperationCanceledException ex) {
            _logger.LogError(ex, "The request to {Url} failed to complete within the permitted time frame", url);
            return Result.Failure(ex.Message);
        }
    }

    public Task<Result<InstantMessagingAccessCodeResponse>> GeneratePreApprovedMessagingAccessCodeAsync(ToolbarUserPrincipal currentUser, CancellationToken cancellationToken) {
        Guard.Against.Null(currentUser);

        // Not awaited here, so errors inside GetDataAsync reach the caller as a failed Result
        // through the returned task.
        return GetDataAsync<InstantMessagingAccessCodeResponse>(currentUser, GetInstantMessagingAccessCodePath, cancellationToken);
    }

    public Task<Result> RevokePreApprovedMessagingAccessAsync(ToolbarUserPrincipal identity, string applicationIdentifier, CancellationToken cancellationToken) {
        Guard.Against.Null(identity);
        Guard.Against.NullOrWhiteSpace(applicationIdentifier);
        
        // For an identifier "abc" this sends DELETE to "/api/v1/messages/instant/access/abc". Null
        // or whitespace-only identifiers are rejected by the guard before any request.
        return SendQueryAsync(identity, $"{RevokeInstantMessagingApplicationTokenPath}/{applicationIdentifier}", HttpMethod.Delete, cancellationToken);
    }

    public Task<Result<InstantMessagingApprovedApplicationsResponse>> GetPreApprovedMessagingApplicationsAsync(ToolbarUserPrincipal identity, CancellationToken cancellationToken) {
        Guard.Against.Null(identity);
        
        return GetDataAsync<InstantMessagingApprovedApplicationsResponse>(identity, GetInstantMessagingApplicationsPath, cancellationToken);
    }

    public Task<Result<PendingMessageResponse>> GetInstantMessagesAsync(ToolbarUserPrincipal identity, int? maxListSize, CancellationToken cancellationToken = default) {
        Guard.Against.Null(identity);
        
        _logger.LogDebug("Getting instant messages with max list size set to {maxListSize}", maxListSize);

        // A value of 50 gives "/api/v1/messages/instant?max-list-size=50". A null leaves the query
        // string off entirely, and the number is not range-checked here.
        var url = maxListSize.HasValue ? $"{GetInstantMessagesPath}?max-list-size={maxListSize}" : GetInstantMessagesPath;
        
        return GetDataAsync<PendingMessageResponse>(identity, url, cancellationToken);
    }

    /// <summary>
    /// Posts a widget event for the user and optional patient, and reports whether the server asks
    /// for an alert to be shown.
    /// </summary>
    public async Task<Result<bool>> GetShouldDisplayAlertForWidgetAsync(ToolbarUserPrincipal identity, WidgetId widgetId, WidgetSubscriptionEvent eventType, DateTimeOffset effectiveTime, Maybe<LocalPatientInstance> subject, CancellationToken cancellationToken) {
        
        Guard.Against.Null(widgetId);

        // These are mapped the same way as in the launch URL call, so a missing user identity or
        // subject becomes a null payload property.
        var userPayload = CreateServerPayloadModel(identity.LocalSystemUserIdentity);
        var patientPayload = CreateServerPayloadModel(subject);

        var payload = new WidgetEventRequest {
            Patient = patientPayload,
            User = userPayload,
            EventTimestamp = effectiveTime,
            EventType = WidgetSubscriptionEvents.ToServerName(eventType),
            WidgetId = widgetId.Value
        };

        var url = "api/v1/widgets/events";
        
        // Created before the try so the using declaration covers it on every exit path, including
        // the catches.
        using var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);

        try {
            // Null properties are left out instead of being written as null, so an absent patient
            // or user does not appear in the body at all. Property names are camel-cased.
            requestMessage.Content = JsonContent.Create(payload, options: new JsonSerializerOptions {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });

            using var response = await SendRequestAsync(requestMessage, identity, cancellationToken).ConfigureAwait(false);

            // On a non-success status the body is not read, and the failure message carries the
            // status code.
            if (!response.IsSuccessStatusCode) {
                _logger.LogError("The request to {Url} resulted in HTTP response status code {StatusCode}", url, response.StatusCode);
                return Result.Failure<bool>($"The request to {url} resulted in HTTP response status code {response.StatusCode}");
            }

            var responseModel = await response.Content.ReadFromJsonAsync<WidgetEventResponse>(cancellationToken).ConfigureAwait(false);

            // A JSON null body gives false rather than a failure. The bool converts implicitly
            // into a successful Result.
            return responseModel?.Alert ?? false;
        }
        catch (HttpRequestException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in an error when sending the request", url);
            // The failure messages in these catches are fixed texts, so the exception detail
            // appears only in the log.
            return Result.Failure<bool>("The request to api/v1/widgets/events resulted in an error when sending the request");
        }
        catch (JsonException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in a response that could not be parsed into the expected JSON representation", url);
            return Result.Failure<bool>("The request to api/v1/widgets/events resulted in a response that could not be parsed into the expected JSON representation");
        }
        catch (OperationCanceledException ex) {
            _logger.LogError(ex, "The request to {Url} failed to complete within the permitted time frame", url);
            return Result.Failure<bool>("The request to api/v1/widgets/events failed to complete within the permitted time frame");
        }
    }

    public Task<Result> CallAuthCheckAsync(ToolbarUserPrincipal identity, CancellationToken cancellationToken) {
        // A GET where only the status code counts; the body is ignored.
        return SendQueryAsync(identity, "toolbar/v1/client/auth-check", HttpMethod.Get, cancellationToken);
    }

    public Task<Result> CallPlatformPingAsync(CancellationToken cancellationToken) {
        // ToolbarUserPrincipal.Empty is passed in place of a user; how the request is enriched for
        // it is left to ApiAccessTokenProvider.
        return SendQueryAsync(ToolbarUserPrincipal.Empty, "platform/v1/system/ping", HttpMethod.Get, cancellationToken);
    }

    public async Task<Result<IReadOnlyCollection<SecurityKey>>> GetSigningPublicKeyAsync(CancellationToken cancellationToken) {
        // On a hit the stored keys are returned with no network call; on a miss the method falls
        // through to fetch them.
        var fromCache = _memoryCache.Get<IReadOnlyCollection<SecurityKey>>("api/v1/public-keys");
        if (fromCache != null) {
            _logger.LogInformation("Cache hit for signing public keys");
            return Result.Success(fromCache);
        }
        
        // Fetched with the empty principal, like the ping call.
        var result = await GetDataAsync<JsonWebKeysCollection>(ToolbarUserPrincipal.Empty, "api/v1/public-keys", cancellationToken).ConfigureAwait(false);
        if (result.IsFailure) {
            // Failures are not cached, so the next call tries the server again.
            return result.ConvertFailure<IReadOnlyCollection<SecurityKey>>();
        }

        var securityKeys = result.Value.ToSecurityKeys();

        _logger.LogInformation("Received a total of `{PublicKeyCount}` security keys from the server", securityKeys.Length);

        var cacheTimeout = _cacheOptions.CurrentValue.ServerSigningKeysCacheDuration;
        // With a duration of ten minutes, calls in the next ten minutes get these keys from the
        // cache and the first call after that fetches again. An empty key set is cached the same
        // way.
        _memoryCache.Set("api/v1/public-keys", securityKeys, cacheTimeout);
        return Result.Success<IReadOnlyCollection<SecurityKey>>(securityKeys);
    }

    /// <summary>
    /// Shared GET path for most reads. A non-success status, a JSON null body, a transport error,
    /// malformed JSON and cancellation each become a failed Result with a message, and all but the
    /// first two are also logged here.
    /// </summary>
    private async Task<Result<T>> GetDataAsync<T>(ToolbarUserPrincipal identity, string url, CancellationToken cancellationToken) {
        
        Guard.Against.Null(identity);
        Guard.Against.NullOrWhiteSpace(url);

        try {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            using var response = await SendRequestAsync(request, identity, cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode) {
                return Result.Failure<T>($"A request to the server failed with response code {response.StatusCode}");
            }

            var result = await response.Content.ReadFromJsonAsync<T>(ResponseReadingOptions, cancellationToken).ConfigureAwait(false);

            // A body of JSON null deserializes to null and is treated as a failure rather than as
            // a successful null.
            return result != null ? Result.Success(result) : Result.Failure<T>("The server returned a response that could not be parsed");
        }
        catch (HttpRequestException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in an error when sending the request", url);
            return Result.Failure<T>(ex.Message);
        }
        catch (JsonException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in a response that could not be parsed into the expected JSON representation", url);
            return Result.Failure<T>(ex.Message);
        }
        catch (OperationCanceledException ex) {
            _logger.LogError(ex, "The request to {Url} failed to complete within the permitted time frame", url);
            return Result.Failure<T>(ex.Message);
        }
    }

    /// <summary>
    /// Adds credentials to the request, sends it and logs the status. Non-success statuses do not
    /// throw, so every caller checks IsSuccessStatusCode. The returned response is not disposed
    /// here; callers release it with using.
    /// </summary>
    private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage requestMessage, ToolbarUserPrincipal identity, CancellationToken cancellationToken) {

        _logger.LogDebug("Sending {HttpMethod} HTTP request to {Url}", requestMessage.Method, requestMessage.RequestUri);

        // Must run before SendAsync, because headers added after the request has been sent would
        // never reach the server.
        await _accessTokenProvider.EnrichHttpRequestMessageAsync(identity, requestMessage, cancellationToken).ConfigureAwait(false);
        
        // Only the client is disposed at the end of this method, not the response it returns.
        using var client = _clientFactory.CreateClient();
        var response = await client.SendAsync(requestMessage, cancellationToken).ConfigureAwait(false);
        
        // Non-success statuses are logged at Error level and successes at Debug, so failed calls
        // show up even when debug logging is off.
        _logger.Log(response.IsSuccessStatusCode ? LogLevel.Debug : LogLevel.Error, 
            "Request to {Url} resulted in response with HTTP status code {StatusCode}", requestMessage.RequestUri, response.StatusCode);

        return response;
    }

    /// <summary>
    /// Shared path for calls that carry no body and need only a success flag. The method is chosen
    /// by the caller, as with DELETE for revocation, and the response body is never read.
    /// </summary>
    private async Task<Result> SendQueryAsync(ToolbarUserPrincipal identity, string url, HttpMethod method, CancellationToken cancellationToken) {
        try {
            using var request = new HttpRequestMessage(method, url);
            using var response = await SendRequestAsync(request, identity, cancellationToken).ConfigureAwait(false);

            return !response.IsSuccessStatusCode ? Result.Failure($"A request to the server failed with response code {response.StatusCode}") : Result.Success();
        }
        catch (HttpRequestException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in an error when sending the request", url);
            return Result.Failure(ex.Message);
        }
        catch (JsonException ex) {
            _logger.LogError(ex, "The request to {Url} resulted in a response that could not be parsed into the expected JSON representation", url);
            return Result.Failure(ex.Message);
        }
        catch (OperationCanceledException ex) {
            _logger.LogError(ex, "The request to {Url} failed to complete within the permitted time frame", url);
            return Result.Failure(ex.Message);
        }
    }

    private static async Task<bool> IsWidgetBlockedAsync(HttpResponseMessage response, CancellationToken cancellationToken) {
        // Only 400 responses are examined, so any other failing status is reported as a plain
        // failure without its body being read.
        if (response.StatusCode != HttpStatusCode.BadRequest) {
            return false;
        }
        
        var problemDetails = await GetProblemDetailsAsync(response, cancellationToken).ConfigureAwait(false);

        return problemDetails.HasValue && problemDetails.Value?.Type == WidgetBlockedProblemDetailsType && problemDetails.Value?.Title == WidgetBlockedProblemDetailsTitle;
    }

    private static async Task<Maybe<ProblemDetails>> GetProblemDetailsAsync(HttpResponseMessage response, CancellationToken cancellationToken) {

        // Only the media type is compared, ignoring case, so parameters such as a charset do not
        // matter. A body sent as application/json gives None, so the widget is not treated as
        // blocked.
        if (!string.Equals(ProblemDetailsContentType, response.Content.Headers.ContentType?.MediaType, StringComparison.InvariantCultureIgnoreCase)) {
            return Maybe<ProblemDetails>.None;
        }

        var result = await response.Content.ReadFromJsonAsync<ProblemDetails>(ResponseReadingOptions, cancellationToken).ConfigureAwait(false);

        // A body of JSON null gives None instead of a null value.
        return result is not null ? Maybe<ProblemDetails>.From(result) : Maybe<ProblemDetails>.None;
    }

    /// <summary>
    /// Each key is kept as a raw JsonElement so it can be passed whole to JsonWebKey. Keys starts
    /// as an empty array, so a response without a keys property yields zero keys rather than null.
    /// </summary>
    private class JsonWebKeysCollection {

        public ICollection<JsonElement> Keys { get; set; } = Array.Empty<JsonElement>();
        
        public SecurityKey[] ToSecurityKeys() {
            // Each element's JSON text, taken from ToString, is parsed by the JsonWebKey
            // constructor, so three elements give three keys in the same order.
            return Keys.Select(x => new JsonWebKey(x.ToString())).Cast<SecurityKey>().ToArray();
        }
    }
}
