/*
 * Startup for the embedded web host. Configure sets up routing and maps only the test endpoint at
 * its default path.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Ixtarex.Toolbar.Client.UserInterface.WebHost;
internal class WebHostStartup
{
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        app.UseRouting();

        app.UseEndpoints(builder =>
        {
            builder.MapTestEndpoint();
        });
    }
}
