/*
 * Contract for the client's calls to the platform server. It covers widgets, launch URLs and alert
 * checks, pending and instant messages with attachment downloads and status updates, pre-approved
 * messaging access codes and applications, diagnostic auth-check and ping calls, and signing
 * public keys. Results come back as Result values, except launch URLs, which use their own outcome
 * type. Most calls take a user principal; the ping and signing-key calls take none.
 */
using CSharpFunctionalExtensions;
using Microsoft.IdentityModel.Tokens;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Services.Server;

public interface IServerCommunications
{
    Task<Result<GetWidgetsResponse>> GetWidgetsAsync(ToolbarUserPrincipal identity, CancellationToken cancellationToken);

    Task<GetWidgetLaunchUrlOutcome> GetWidgetLaunchUrlAsync(ToolbarUserPrincipal identity, WidgetId widgetId, Maybe<LocalPatientInstance> subject, CancellationToken cancellationToken);

    Task<Result<PendingMessageResponse>> GetMessagesAsync(ToolbarUserPrincipal identity, CancellationToken cancellationToken);

    /// <summary>
    /// The message id is a plain string here, unlike the MessageId type used for attachment
    /// downloads.
    /// </summary>
    Task<Result<PendingMessage>> GetMessageByIdAsync(ToolbarUserPrincipal identity, string messageId, CancellationToken cancellationToken);

    /// <summary>
    /// The attachment bytes are written into a stream that the caller supplies. The attachment
    /// preparer opens and disposes this stream itself.
    /// </summary>
    Task<Result> DownloadMessageAttachmentAsync(ToolbarUserPrincipal identity, MessageId messageId, AttachmentId attachmentId, Stream targetStream, CancellationToken cancellationToken);

    Task<Result> SetMessageStatusAsync(ToolbarUserPrincipal identity, SetMessageStatusRequest setMessageStatusRequest, CancellationToken cancellationToken);

    Task<Result<InstantMessagingAccessCodeResponse>> GeneratePreApprovedMessagingAccessCodeAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken);

    Task<Result> RevokePreApprovedMessagingAccessAsync(ToolbarUserPrincipal user, string applicationIdentifier, CancellationToken cancellationToken);

    Task<Result<InstantMessagingApprovedApplicationsResponse>> GetPreApprovedMessagingApplicationsAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken);

    /// <summary>
    /// Both the list size limit and the token are optional.
    /// </summary>
    Task<Result<PendingMessageResponse>> GetInstantMessagesAsync(ToolbarUserPrincipal identity, int? maxListSize = null, CancellationToken cancellationToken = default);

    Task<Result<bool>> GetShouldDisplayAlertForWidgetAsync(ToolbarUserPrincipal identity, WidgetId widgetId, WidgetSubscriptionEvent eventType, DateTimeOffset effectiveTime, Maybe<LocalPatientInstance> subject, CancellationToken cancellationToken);

    /// <summary>
    /// The auth-check diagnostic passes an empty principal when no user is logged in.
    /// </summary>
    Task<Result> CallAuthCheckAsync(ToolbarUserPrincipal identity, CancellationToken cancellationToken);

    /// <summary>
    /// Takes no identity; the platform diagnostic uses it to test reachability without
    /// authentication.
    /// </summary>
    Task<Result> CallPlatformPingAsync(CancellationToken cancellationToken);

    Task<Result<IReadOnlyCollection<SecurityKey>>> GetSigningPublicKeyAsync(CancellationToken cancellationToken);
}
