/*
 * Contract for recording an audit event on behalf of a toolbar user.
 */
using Ixtarex.Toolbar.Client.Authentication;

namespace Ixtarex.Toolbar.Client.Integration.Auditing;

public interface IAuditEventService
{
    Task SaveAsync(
        ToolbarUserPrincipal user,
        AuditEvent auditEvent,
        CancellationToken cancellationToken);
}
