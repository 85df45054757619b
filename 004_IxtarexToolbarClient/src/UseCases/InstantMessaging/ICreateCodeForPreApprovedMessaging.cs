/*
 * Contract that generates an instant messaging user code for the current user or returns a
 * failure.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.UseCases.InstantMessaging;

public interface ICreateCodeForPreApprovedMessaging
{
    Task<Result<InstantMessagingUserCode>> GenerateCodeAsync(ToolbarUserPrincipal currentUser, CancellationToken cancellationToken);
}
