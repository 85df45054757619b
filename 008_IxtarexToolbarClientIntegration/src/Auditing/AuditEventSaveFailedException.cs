#nullable enable
using System.Net;

namespace Ixtarex.Toolbar.Client.Integration.Auditing;

/// <summary>
/// Exception for audit event failures.
/// </summary>
public class AuditEventSaveFailedException : Exception
{
    /// <inheritdoc/>
    public AuditEventSaveFailedException()
    {
    }

    /// <inheritdoc/>
    public AuditEventSaveFailedException(string message)
        : base(message)
    {
    }

    /// <inheritdoc/>
    public AuditEventSaveFailedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <inheritdoc/>
    public AuditEventSaveFailedException(HttpStatusCode statusCode, string reasonPhrase, string content)
        : base($"Audit request failed with status code: {statusCode}, message: {reasonPhrase}, and content: {content}.")
    {
    }
}
