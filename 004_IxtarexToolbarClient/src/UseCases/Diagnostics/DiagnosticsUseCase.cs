/*
 * Runs diagnostic checks in ascending Order and reports progress through optional callbacks. The
 * constructor sorts the injected checks once. Each run asks the registration service whether the
 * machine is registered and, if it is not, drops checks whose CanRunBeforeRegistration is false.
 * Checks run one after another, and a returned failure goes to the completed callback without
 * stopping the loop. The class also exposes the client id from stored machine credentials, or null
 * when there are none.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Registration;
using Ixtarex.Toolbar.Client.Registration.Storage;
using UnitResult = CSharpFunctionalExtensions.UnitResult<string>;

namespace Ixtarex.Toolbar.Client.UseCases.Diagnostics;

public class DiagnosticsUseCase
{
    private readonly IRegistrationService _registrationService;
    private readonly List<DiagnosticsInstance> _allDiagnosticsInstances;

    public DiagnosticsUseCase(IRegistrationService registrationService, IEnumerable<DiagnosticsInstance> instances)
    {
        _registrationService = registrationService;
        // OrderBy is stable, so checks with equal Order keep their injection order.
        _allDiagnosticsInstances = instances.OrderBy(i => i.Order).ToList();
    }

    public async Task<string?> GetClientIdAsync(CancellationToken cancellationToken)
    {
        Maybe<MachineCredentials> maybeCredentials = await _registrationService.GetMachineCredentialsAsync(cancellationToken);
        return maybeCredentials.HasValue ? maybeCredentials.Value.ClientId : null;
    }

    /// <summary>
    /// Runs any applicable diagnostics
    /// </summary>
    /// <param name="onStarting">Signifies the use case is starting and dispatches the planned test steps that will be executed</param>
    /// <param name="onDiagnosticCheckStarting">Signifies when a diagnostic check is about to start</param>
    /// <param name="onDiagnosticCheckCompleted">Dispatches when a diagnostic check has completed</param>
    public virtual async Task RunDiagnosticsAsync(Action<IEnumerable<string>>? onStarting = null, Action<string>? onDiagnosticCheckStarting = null, Action<string, UnitResult>? onDiagnosticCheckCompleted = null, CancellationToken cancellationToken = default)
    {
        // ConfigureAwait(true) resumes on the captured context, so the callbacks below are invoked
        // there.
        List<DiagnosticsInstance> diagnosticsToRun = await GetDiagnosticsListBasedOnToolbarRegistrationStateAsync(cancellationToken).ConfigureAwait(true);

        List<string> diagnosticStepNames = diagnosticsToRun.Select(i => i.Name).ToList();

        // All names are announced before any check runs. For example, checks B, A and C with Order
        // 2, 1 and 3 are announced as A, B, C.
        onStarting?.Invoke(diagnosticStepNames);

        foreach (DiagnosticsInstance diagnosticInstance in diagnosticsToRun)
        {
            onDiagnosticCheckStarting?.Invoke(diagnosticInstance.Name);

            // An exception thrown by a check propagates and ends the run, so only returned
            // failures reach onDiagnosticCheckCompleted.
            UnitResult result = await diagnosticInstance.RunDiagnosticsAsync(cancellationToken).ConfigureAwait(true);

            onDiagnosticCheckCompleted?.Invoke(diagnosticInstance.Name, result);
        }
    }

    private async Task<List<DiagnosticsInstance>> GetDiagnosticsListBasedOnToolbarRegistrationStateAsync(CancellationToken cancellationToken)
    {
        bool isRegistered = await _registrationService.IsRegisteredAsync(cancellationToken).ConfigureAwait(false);
        // When registered, this returns the shared sorted list itself rather than a filtered copy.
        return isRegistered ? _allDiagnosticsInstances : _allDiagnosticsInstances.Where(i => i.CanRunBeforeRegistration).ToList();
    }
}
