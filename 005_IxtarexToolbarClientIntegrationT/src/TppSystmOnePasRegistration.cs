/*
 * Register forwards the container and configuration to AddPasServices, which binds
 * TppConfiguration from its configuration section.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

/// <inheritdoc />
public class TppSystmOnePasRegistration : IRegisterLocalSystemConnection
{
    /// <inheritdoc />
    public void Register(IServiceCollection services, IConfiguration configuration)
    {
        services.AddPasServices(configuration);
    }
}
