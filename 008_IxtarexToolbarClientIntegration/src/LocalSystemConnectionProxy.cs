/*
 * Presents several local PAS connections as one object, forwarding each operation to whichever
 * connection is currently selected. At construction it reads every connection's name from the
 * factory and restores the last choice from the user data store, or else takes the first name.
 * Changing the selection stores the new name and publishes a LocalSystemConnectionChangedEvent
 * through MediatR. Each forwarded call looks the selected connection up again by name from the
 * factory, so connection names must be unique and must match this list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using MediatR;
using Microsoft.Extensions.Logging;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Integration.Events;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.ImportDocument;
using Ixtarex.Toolbar.Client.UseCases.InstantMessaging;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.Integration
{
    public class LocalSystemConnectionProxy :
        ISupportChangingSelectedLocalSystemConnection,
        IGetCurrentLocalSystemUser,
        IFindPatients,
        IExecuteDocumentImport,
        IGetCurrentSubjectData,
        IExecuteAutomaticDocumentImport,
        IVerifySupportedSystemSupplier,
        IDefineLocalSystemConnectionMetadata,
        IVerifyLocalSystemConnection,
        ILocalSystemConnectionTypeChecker
    {
        /// <summary>
        /// Key used in the user data store to refer to the current selected local system connection.
        /// </summary>
        internal static string UserDataStoreKey { get; } = "LocalSystemConnectionName";

        private readonly IUserDataStore _userDataStore;
        private readonly IMediator _mediator;
        private readonly ILocalSystemConnectionFactory _factory;
        /// <summary>
        /// Captured once in the constructor, in factory order; index 0 is the fallback selection.
        /// </summary>
        private readonly ReadOnlyCollection<string> _localSystemNames;
        /// <summary>
        /// After construction this is always one of _localSystemNames, because both the constructor
        /// and the setter only assign names taken from or checked against that list.
        /// </summary>
        private string _currentLocalSystemName;

        public LocalSystemConnectionProxy(ILocalSystemConnectionFactory factory, IUserDataStore userDataStore, IMediator mediator, ILogger<LocalSystemConnectionProxy> logger)
        {
            _factory = Ardalis.GuardClauses.Guard.Against.Null(factory, nameof(factory));
            _userDataStore = Ardalis.GuardClauses.Guard.Against.Null(userDataStore, nameof(userDataStore));
            _mediator = Ardalis.GuardClauses.Guard.Against.Null(mediator, nameof(mediator));
            // Names must be unique, because GetLocalSystemConnection later finds the connection by
            // name with Single.
            _localSystemNames = factory.GetLocalSystemConnections().Select(meta => meta.GetLocalSystemStringName()).ToList().AsReadOnly();
            // With no connections there is nothing to forward to, so construction fails rather
            // than leaving the proxy without a selection.
            if (_localSystemNames.Count is 0)
            {
                throw new InvalidOperationException(
                    "The system was unable to find any registered instances that can communicate with a local PAS. " +
                    "This normally indicates an issue with the setup and configuration of the Toolbar desktop client.");
            }
            logger.LogDebug("Read a total of {Count} local system connection providers", _localSystemNames.Count);
            // A stored name is reused only if it matches a registered connection. For example,
            // with names A and B and a stored C, the selection falls back to A.
            if (userDataStore.TryGetValue(UserDataStoreKey, out string name) && _localSystemNames.Contains(name))
            {
                _currentLocalSystemName = name;
                logger.LogInformation("Read {Name} as last used local system connections and set that as selected value", name);
            }
            else
            {
                // The fallback is not written to the store; only SetLocalSystemConnectionNameAsync
                // saves a name.
                _currentLocalSystemName = _localSystemNames[0];
                logger.LogInformation("Failed to locate {Name} in the list of available local system connections, defaulted connection to {Default}",
                    name, _currentLocalSystemName);
            }
        }

        /// <summary>
        /// With exactly one connection there is nothing to choose, so this is false.
        /// </summary>
        public bool SupportsLocalSystemSelection => _localSystemNames.Count > 1;

        public async Task SetLocalSystemConnectionNameAsync(string name, CancellationToken cancellationToken)
        {
            // Reselecting the current name does nothing: nothing is stored and no event is
            // published.
            if (string.Equals(name, _currentLocalSystemName, StringComparison.Ordinal))
            {
                return;
            }
            // An unknown name is rejected before any state changes.
            if (_localSystemNames.All(x => x != name))
            {
                throw new ArgumentException($"Unsupported local system name {name}");
            }
            // Field, store and event are updated in this order, so if publishing fails or is
            // cancelled, the new selection is already active and saved.
            _currentLocalSystemName = name;
            _userDataStore.SetValue(UserDataStoreKey, name);
            await _mediator.Publish(new LocalSystemConnectionChangedEvent(name), cancellationToken);
        }
        public string GetLocalSystemConnectionName() => _currentLocalSystemName;

        public IReadOnlyCollection<string> GetLocalSystemConnectionNames() => _localSystemNames;

        public Task<FaultableQueryResult<LocalSystemUserIdentity>> GetLocalSystemUserAsync(CancellationToken cancellationToken)
        {
            // The selected connection must implement IGetCurrentLocalSystemUser, because the as
            // cast gives null for a connection that does not. The same holds for each interface in
            // the forwarding methods below.
            var connection = GetLocalSystemConnection() as IGetCurrentLocalSystemUser;
            return connection.GetLocalSystemUserAsync(cancellationToken);
        }

        public Task<FaultableQueryResult<LocalPatientInstance>> FindDemographicsAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext, FindDemographicsQuery query, CancellationToken cancellationToken = default)
        {
            var connection = GetLocalSystemConnection() as IFindPatients;
            return connection.FindDemographicsAsync(user, thirdPartyContext, query, cancellationToken);
        }

        /// <summary>
        /// This overload takes ImportDocumentMetaData; the one below with
        /// AutomaticImportDocumentMetaData goes to IExecuteAutomaticDocumentImport.
        /// </summary>
        public Task<ImportDocumentOutcome> ExecuteAsync(
            ToolbarUserPrincipal user,
            ThirdPartyContext thirdPartyContext,
            ImportDocumentMetaData requestMetaData,
            ICollection<ImportAttachment> documentFiles,
            ICollection<CodedDataItemDetail> codedDataItems,
            CancellationToken cancellationToken)
        {
            var connection = GetLocalSystemConnection() as IExecuteDocumentImport;
            return connection.ExecuteAsync(user, thirdPartyContext, requestMetaData, documentFiles, codedDataItems, cancellationToken);
        }

        public Task<FaultableQueryResult<LocalPatientInstance>> GetCurrentSubjectAsync(ToolbarUserPrincipal principalUser, ThirdPartyContext thirdPartyContext, CancellationToken cancellationToken)
        {
            var connection = GetLocalSystemConnection() as IGetCurrentSubjectData;
            return connection.GetCurrentSubjectAsync(principalUser, thirdPartyContext, cancellationToken);
        }

        public Task<AutomaticImportDocumentOutcome> ExecuteAsync(
            ToolbarUserPrincipal user,
            ThirdPartyContext thirdPartyContext,
            AutomaticImportDocumentMetaData requestMetaData,
            ICollection<ImportAttachment> documentFiles,
            ICollection<CodedDataItemDetail> codedDataItems,
            CancellationToken cancellationToken)
        {
            var connection = GetLocalSystemConnection() as IExecuteAutomaticDocumentImport;
            return connection.ExecuteAsync(user, thirdPartyContext, requestMetaData, documentFiles, codedDataItems, cancellationToken);
        }

        public Task<bool> VerifySupportedSystemSupplierAsync(
            ThirdPartyContext thirdPartyContext,
            CancellationToken cancellationToken)
        {
            var connection = GetLocalSystemConnection() as IVerifySupportedSystemSupplier;
            return connection.VerifySupportedSystemSupplierAsync(thirdPartyContext, cancellationToken);
        }

        public string GetLocalSystemStringName()
        {
            var connection = GetLocalSystemConnection() as IDefineLocalSystemConnectionMetadata;
            // Gives the selected connection's own name, which equals _currentLocalSystemName
            // because the connection was found by that name.
            return connection.GetLocalSystemStringName();
        }

        public Task<Result> VerifyConnectionAsync(CancellationToken cancellationToken)
        {
            var connection = GetLocalSystemConnection() as IVerifyLocalSystemConnection;
            return connection.VerifyConnectionAsync(cancellationToken);
        }

        /// <summary>
        /// This overload also passes the user and third-party context on to the selected
        /// connection.
        /// </summary>
        public Task<Result> VerifyConnectionAsync(ToolbarUserPrincipal user, ThirdPartyContext thirdPartyContext,
            CancellationToken cancellationToken)
        {
            var connection = GetLocalSystemConnection() as IVerifyLocalSystemConnection;
            return connection.VerifyConnectionAsync(user, thirdPartyContext, cancellationToken);
        }


        /// <summary>
        /// True only when the selected connection instance is a T, which means T itself, a type
        /// derived from it, or a type implementing it.
        /// </summary>
        public bool IsCurrentLocalSystemConnection<T>() where T : ILocalSystemConnection
            => GetLocalSystemConnection() is T;

        /// <summary>
        /// Runs on every call instead of caching the result. Single throws if no connection, or
        /// more than one, has the selected name.
        /// </summary>
        private ILocalSystemConnection GetLocalSystemConnection()
            => _factory.GetLocalSystemConnections().Single(x => x.GetLocalSystemStringName() == _currentLocalSystemName);
    }
}
