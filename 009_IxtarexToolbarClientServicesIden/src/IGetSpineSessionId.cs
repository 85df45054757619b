using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;

namespace Ixtarex.Toolbar.Client.Services.IdentityAgent;

/// <summary>
///     Implementations of IGetSpineSessionId provide a way to retrieve the current Spine Session Id for the user
/// </summary>
public interface IGetSpineSessionId
{
    /// <summary>
    /// Returns None when no id is available. Implementations shown here signal absence through None
    /// and do not throw.
    /// </summary>
    Task<Maybe<SpineSessionId>> GetSpineSessionIdAsync(CancellationToken cancellationToken);
}
