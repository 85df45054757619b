/*
 * Defines asynchronous saving and loading of a device-id map with string keys and values.
 */
using CSharpFunctionalExtensions;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.Integration.Tpp.Storage
{
    public interface IStoreDeviceIds
    {
        Task StoreAsync(IDictionary<string, string> deviceId, CancellationToken cancellationToken);
        /// <summary>
        /// The Maybe result lets callers tell no stored map apart from a stored empty map.
        /// </summary>
        Task<Maybe<Dictionary<string, string>>> GetAsync(CancellationToken cancellationToken);
    }
}
