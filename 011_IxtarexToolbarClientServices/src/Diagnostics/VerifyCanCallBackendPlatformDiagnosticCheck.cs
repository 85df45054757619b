/*
 * Diagnostic check that pings the platform without any user identity and maps a failure to a fixed
 * resource message. It does not override CanRunBeforeRegistration, so it keeps the base class
 * setting.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.UseCases.Diagnostics;

namespace Ixtarex.Toolbar.Client.Services.Diagnostics;

public class VerifyCanCallBackendPlatformDiagnosticCheck : DiagnosticsInstance
{
    private readonly IServerCommunications _server;

    public VerifyCanCallBackendPlatformDiagnosticCheck(IServerCommunications server, ILogger<VerifyCanCallBackendPlatformDiagnosticCheck> logger)
        : base(10, "Can find conneQt Platform?")
    {
        _server = server;
    }

    public override async Task<UnitResult<string>> RunDiagnosticsAsync(CancellationToken cancellationToken)
    {
        Result outcome = await _server.CallPlatformPingAsync(cancellationToken);

        // The failure detail from the ping is discarded in favour of the resource text.
        return outcome.IsSuccess ? outcome : Resources.DiagnosticsErrorFailedToCallPlatformUnauthenticatedEndpoint;
    }
}
