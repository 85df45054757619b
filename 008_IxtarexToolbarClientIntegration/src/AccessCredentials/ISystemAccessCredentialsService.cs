namespace Ixtarex.Toolbar.Client.Integration.AccessCredentials;

/// <summary>
/// Provide external client applications with credentials (or a reference to a secure store containing said credentials) to use for
/// connecting to external services/systems like CAD etc
/// </summary>
public interface ISystemAccessCredentialsService
{
    /// <summary>
    /// Looks up credentials for one system and third-party client; a success with no value means
    /// none exist, which is different from a failure.
    /// </summary>
    Task<FaultableQueryResult<T>> GetSystemAccessCredentialsAsync<T>(
        IntegrationSystem integrationSystem,
        ThirdPartyContext thirdPartyContext,
        CancellationToken cancellationToken)
        where T : class;
}
