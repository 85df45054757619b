/*
 * Contract for adding a local system connection's services to the container from configuration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtarex.Toolbar.Client.Integration;

public interface IRegisterLocalSystemConnection
{
    void Register(IServiceCollection services, IConfiguration configuration);
}
