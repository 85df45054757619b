/*
 * Diagnostic check that calls the platform's authentication-check endpoint as the logged-in user,
 * and reduces any failure to one resource error message. It reports that it cannot run before
 * registration.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.Diagnostics;

namespace Ixtarex.Toolbar.Client.Services.Diagnostics;

public class VerifyCanCallBackendAuthCheckEndpointDiagnosticCheck : DiagnosticsInstance
{
    private readonly IServerCommunications _server;
    private readonly ILoggedInUserStore _userStore;

    public VerifyCanCallBackendAuthCheckEndpointDiagnosticCheck(IServerCommunications server, ILoggedInUserStore userStore, ILogger<VerifyCanCallBackendPlatformDiagnosticCheck> logger)
        : base(20, "Can call conneQt Platform authentication endpoint?")
    {
        _server = server;
        _userStore = userStore;
    }

    public override bool CanRunBeforeRegistration => false;
    
    public override async Task<UnitResult<string>> RunDiagnosticsAsync(CancellationToken cancellationToken)
    {
        // With no stored principal, the call is still made with ToolbarUserPrincipal.Empty rather
        // than skipped, so the server's answer decides the outcome.
        if (!_userStore.TryGetUserPrincipal(out ToolbarUserPrincipal? loggedInUser))
        {
            loggedInUser = ToolbarUserPrincipal.Empty;
        }

        Result outcome = await _server.CallAuthCheckAsync(loggedInUser, cancellationToken);

        // The server's own error text is dropped here; only a success result is passed back
        // unchanged.
        return outcome.IsSuccess ? outcome : Resources.DiagnosticsErrorFailedToCallPlatformAuthenticatedEndpoint;
    }
}
