/*
 * Used when the native library fails verification. Every request is answered with Maybe.None in an
 * already completed task, so the token provider returns None as well.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

public class NullGetSpineSessionIdImpl(ILogger<NullGetSpineSessionIdImpl> logger) : IGetSpineSessionId
{
    private readonly ILogger<NullGetSpineSessionIdImpl> _logger = Guard.Against.Null(logger);

    /// <inheritdoc />
    public Task<Maybe<SpineSessionId>> GetSpineSessionIdAsync(CancellationToken cancellationToken)
    {
        _logger.LogDebug("Null implementation returning no Spine Session Id available");

        /* The Null Pattern, something like it */
        return Task.FromResult(Maybe<SpineSessionId>.None);
    }
}
