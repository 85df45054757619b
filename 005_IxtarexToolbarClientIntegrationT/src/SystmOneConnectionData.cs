using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Registration;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <summary>
/// Connection data specific to the SystmOne client.
/// </summary>
/// <param name="ClientPortNumber">The SystmOne client port number.</param>
/// <param name="ApiKey">The SystmOne client API key.</param>
/// <param name="DeviceVersion">The SystmOne client device version.</param>
/// <param name="UserCacheLifetime">The period to cache user data in the protocol before re-querying.</param>
/// <param name="ClientId">A unique identifier for a client instance.</param>
public record SystmOneConnectionData(
    int ClientPortNumber,
    string ApiKey,
    string DeviceVersion,
    TimeSpan UserCacheLifetime,
    string ClientId);
