/*
 * Diagnostic check that asks the local connection verifier whether the local PAS can be reached.
 * Unlike the other checks, it passes the verifier's own error text through instead of substituting
 * a resource string. It logs success at debug level and reports that it cannot run before
 * registration.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.UseCases.Diagnostics;

namespace Ixtarex.Toolbar.Client.Services.Diagnostics;

public class VerifyCanCommunicateWithLocalPasDiagnosticCheck : DiagnosticsInstance
{
    private readonly IVerifyLocalSystemConnection _localSystemConnection;
    private readonly ILogger<VerifyCanCommunicateWithLocalPasDiagnosticCheck> _logger;

    public VerifyCanCommunicateWithLocalPasDiagnosticCheck(IVerifyLocalSystemConnection localSystemConnection, ILogger<VerifyCanCommunicateWithLocalPasDiagnosticCheck> logger)
        : base(40, "Can communicate with local PAS?")
    {
        _localSystemConnection = localSystemConnection;
        _logger = logger;
    }

    public override bool CanRunBeforeRegistration => false;

    public override async Task<UnitResult<string>> RunDiagnosticsAsync(CancellationToken cancellationToken)
    {
        Result connectionResult = await _localSystemConnection.VerifyConnectionAsync(cancellationToken)
                                                              .ConfigureAwait(false);

        if (connectionResult.IsSuccess)
        {
            _logger.LogDebug("Successfully communicated with local PAS");

            return UnitResult.Success<string>();
        }

        // The error string converts implicitly to a failed UnitResult<string>, so the caller sees
        // the verifier's exact message.
        return connectionResult.Error;
    }
}
