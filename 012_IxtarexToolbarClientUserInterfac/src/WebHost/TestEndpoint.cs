/*
 * Adds a GET route, /test by default, that answers with a fixed HTML line showing the embedded web
 * host is listening. It returns the builder so calls can be chained.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Ixtarex.Toolbar.Client.UserInterface.WebHost;

internal static class TestEndpoint
{
    internal static IEndpointRouteBuilder MapTestEndpoint(this IEndpointRouteBuilder builder, string pattern = "/test")
    {
        builder.MapGet(pattern, context => context.Response.WriteAsync("<div>The conneQt&copy; Toolbar desktop client is listening for requests...</div>"));

        return builder;
    }
}
