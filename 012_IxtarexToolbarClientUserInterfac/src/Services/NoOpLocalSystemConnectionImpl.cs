/*
 * Stands in for a local system connection by answering each request shown here with a failure or a
 * negative, without doing any work. The user lookup returns a failed query result and supplier
 * verification returns false. Both connection checks return a failed Result, and the overload
 * taking a user and context simply forwards to the token-only one. No state changes between calls,
 * so calls can be made in any order.
 */
using CSharpFunctionalExtensions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.UserInterface.Services;

/// <summary>
/// Implement the Local System interface to do absolutely nothing.
/// </summary>
partial class NoOpLocalSystemConnectionImpl :
    ILocalSystemConnection,
    IGetCurrentLocalSystemUser, 
    IFindPatients,
    IExecuteDocumentImport,
    IGetCurrentSubjectData,
    IExecuteAutomaticDocumentImport,
    IVerifySupportedSystemSupplier,
    IDefineLocalSystemConnectionMetadata,
    IVerifyLocalSystemConnection
{
    /// <summary>
    /// One message serves both as the failure text for the user lookup and connection checks and as
    /// the value GetLocalSystemStringName returns. Editing it changes the reported system name as
    /// well as the errors.
    /// </summary>
    private const string Error = "- No Local System Connection Found -";

    /// <inheritdoc cref="IGetCurrentLocalSystemUser.GetLocalSystemUserAsync" />
    public Task<FaultableQueryResult<LocalSystemUserIdentity>> GetLocalSystemUserAsync(CancellationToken cancellationToken) =>
        Task.FromResult(FaultableQueryResult<LocalSystemUserIdentity>.Failure(Error));

    /// <inheritdoc cref="IVerifySupportedSystemSupplier.VerifySupportedSystemSupplierAsync" />
    public Task<bool> VerifySupportedSystemSupplierAsync(ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken) =>
        Task.FromResult(false);

    /// <inheritdoc cref="IDefineLocalSystemConnectionMetadata.GetLocalSystemStringName" />
    public string GetLocalSystemStringName() =>
        Error;

    /// <inheritdoc cref="IVerifyLocalSystemConnection.VerifyConnectionAsync(CancellationToken)" />
    public Task<Result> VerifyConnectionAsync(CancellationToken cancellationToken) =>
        Task.FromResult(Result.Failure(Error));

    /// <inheritdoc cref="IVerifyLocalSystemConnection.VerifyConnectionAsync(ToolbarUserPrincipal, ThirdPartyContext, CancellationToken)" />
    public Task<Result> VerifyConnectionAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken) =>
        VerifyConnectionAsync(cancellationToken);
}
