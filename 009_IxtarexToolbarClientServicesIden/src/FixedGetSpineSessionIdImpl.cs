/*
 * Returns one preset Spine Session Id on every request, as an already completed task with no I/O.
 * The id is set at construction and never changes.
 */
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

public class FixedGetSpineSessionIdImpl(
    SpineSessionId spineSessionId,
    ILogger<FixedGetSpineSessionIdImpl> logger
) : IGetSpineSessionId
{
    /// <summary>
    /// Null is rejected here, so callers always get a value and never None.
    /// </summary>
    private readonly SpineSessionId _spineSessionId = Guard.Against.Null(spineSessionId);
    private readonly ILogger<FixedGetSpineSessionIdImpl> _logger = Guard.Against.Null(logger);

    public Task<Maybe<SpineSessionId>> GetSpineSessionIdAsync(CancellationToken cancellationToken)
    {
        _logger.LogDebug(
            "Returning fixed Spine Session Id"
        );

        return Task.FromResult(Maybe<SpineSessionId>.From(_spineSessionId));
    }
}
