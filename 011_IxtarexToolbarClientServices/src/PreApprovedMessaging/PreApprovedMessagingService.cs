/*
 * Adapts the server's pre-approved messaging calls to three use-case interfaces: generating an
 * access code for a user, listing the third-party applications the user has approved, and revoking
 * one of them. Each method forwards the principal and cancellation token to IServerCommunications.
 * Server failures are passed on unchanged, and successful responses are mapped to domain models.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

namespace Ixtarex.Toolbar.Client.Services.PreApprovedMessaging;

public class PreApprovedMessagingService :
    ICreateCodeForPreApprovedMessaging,
    IQueryForApplicationsPermittedToUsePreApprovedMessaging,
    IRevokePermissionForPreApprovedMessaging
{
    private readonly IServerCommunications _serverCommunications;

    public PreApprovedMessagingService(IServerCommunications serverCommunications)
    {
        _serverCommunications = Guard.Against.Null(serverCommunications);
    }

    public async Task<Result<InstantMessagingUserCode>> GenerateCodeAsync(
        ToolbarUserPrincipal currentUser,
        CancellationToken cancellationToken)
    {
        var serverResponse = await _serverCommunications
            .GeneratePreApprovedMessagingAccessCodeAsync(currentUser, cancellationToken)
            .ConfigureAwait(false);

        if (serverResponse.IsFailure)
        {
            // ConvertFailure keeps the server's error but retypes the Result, since a failure has
            // no code to map.
            return serverResponse.ConvertFailure<InstantMessagingUserCode>();
        }

        return Result.Success(new InstantMessagingUserCode(
            serverResponse.Value.Code,
            serverResponse.Value.ExpiryTime));
    }

    public async
        Task<Result<
            ICollection<ApprovedThirdPartyApplication>>>
        GetApprovedApplicationsAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
    {
        var serverResponse = await _serverCommunications
            .GetPreApprovedMessagingApplicationsAsync(user, cancellationToken)
            .ConfigureAwait(false);

        if (serverResponse.IsFailure)
        {
            return serverResponse.ConvertFailure<
                ICollection<ApprovedThirdPartyApplication>>();
        }

        // Each server entry becomes a domain application, with timestamps converted to UTC, so
        // 10:00 +02:00 becomes 08:00. A null last-message time becomes Maybe None rather than a
        // default date.
        var mappedToDomainModelResult = serverResponse.Value.Applications
            .Select(x =>
                new ApprovedThirdPartyApplication
                {
                    Id = x.Id,
                    ApplicationName = x.SystemName,
                    SupplierName = x.ProviderName,
                    PermissionGrantedTimestamp = x.UpdatedTimestamp.UtcDateTime,
                    LastUsedTimestamp = x.LatestMessageTimestamp is { } lastUsed ? lastUsed.UtcDateTime : Maybe<DateTime>.None
                })
            .ToList();
        // The cast is needed because Result.Success infers its type from the argument, and a
        // Result of List is not the Result of ICollection this method returns.
        var asCollection = (ICollection<ApprovedThirdPartyApplication>)mappedToDomainModelResult;
        return Result.Success(asCollection);
    }

    public Task<Result> RevokeAccessAsync(ToolbarUserPrincipal user, ApprovedThirdPartyApplication application,
        CancellationToken cancellationToken)
    {
        // Only the application's Id is sent to the server.
        return _serverCommunications.RevokePreApprovedMessagingAccessAsync(user, application.Id, cancellationToken);
    }
}
