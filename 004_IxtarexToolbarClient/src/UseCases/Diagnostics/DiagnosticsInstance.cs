/*
 * Base for one diagnostic check: Order sets its run position, and a failed UnitResult carries an
 * error string. It may run before registration unless overridden.
 */
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.UseCases.Diagnostics;

public abstract class DiagnosticsInstance(int order, string name)
{
    public int Order { get; } = order;
    public string Name { get; } = name;
    public virtual bool CanRunBeforeRegistration { get; } = true;
    public abstract Task<UnitResult<string>> RunDiagnosticsAsync(CancellationToken cancellationToken);
}
