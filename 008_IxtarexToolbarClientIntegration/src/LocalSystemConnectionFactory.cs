/*
 * Supplies the local system connections by asking the service container for every
 * ILocalSystemConnection registration.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace Ixtarex.Toolbar.Client.Integration
{
    public class LocalSystemConnectionFactory : ILocalSystemConnectionFactory
    {
        private readonly System.IServiceProvider _serviceProvider;

        public LocalSystemConnectionFactory(System.IServiceProvider serviceProvider)
            => _serviceProvider = serviceProvider;

        /// <summary>
        /// Resolves again on each call and yields an empty sequence when none are registered.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ILocalSystemConnection> GetLocalSystemConnections()
            => _serviceProvider.GetServices<ILocalSystemConnection>();
    }
}
