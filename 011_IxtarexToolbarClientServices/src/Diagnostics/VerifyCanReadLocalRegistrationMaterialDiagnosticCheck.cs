/*
 * Diagnostic check that counts registration material as readable when the registration service
 * yields machine credentials. An empty Maybe becomes a fixed resource error. Only the presence of
 * credentials is tested; their contents are not inspected.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.UseCases.Diagnostics;

namespace Ixtarex.Toolbar.Client.Services.Diagnostics;

public class VerifyCanReadLocalRegistrationMaterialDiagnosticCheck : DiagnosticsInstance
{
    private readonly IRegistrationService _registrationService;

    public VerifyCanReadLocalRegistrationMaterialDiagnosticCheck(IRegistrationService registrationService) : base(30, "Can read local registration material?")
    {
        _registrationService = registrationService;
    }

    public override bool CanRunBeforeRegistration => false;

    public override async Task<UnitResult<string>> RunDiagnosticsAsync(CancellationToken cancellationToken)
    {
        Maybe<Registration.Storage.MachineCredentials> registrationMaterial = await _registrationService.GetMachineCredentialsAsync(cancellationToken)
                                                                                                         .ConfigureAwait(false);

        // HasValue is the only test; any credentials returned count as success.
        return registrationMaterial.HasValue ? UnitResult.Success<string>() : Resources.DiagnosticsErrorCannotReadRegistrationKey;
    }
}
