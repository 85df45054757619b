/*
 * Registers the Altatec local-system connection's services by passing the service collection and
 * configuration to the AddPasServices extension; Register adds nothing itself.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Ixtarex.Toolbar.Client.Integration.AccessCredentials;
using Ixtarex.Toolbar.Client.UseCases.FindLocalPatient;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;

namespace Ixtarex.Toolbar.Client.Integration.Altatec;

public class AltatecPasRegistration : IRegisterLocalSystemConnection
{
  public void Register(
    IServiceCollection services,
    IConfiguration configuration
  )
  {
    services.AddPasServices(
      configuration
    );
  }
}
