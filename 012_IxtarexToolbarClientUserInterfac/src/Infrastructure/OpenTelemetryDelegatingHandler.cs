/*
 * Attaches an access token to each outgoing request before forwarding it to the HttpClientHandler
 * it creates itself. It resolves the token provider and logged-in user store from
 * App.ServiceProvider on every send. Without a service provider, or when enrichment leaves no
 * Authorization header, nothing is sent and an empty default HttpResponseMessage is returned.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.DependencyInjection;

using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;

using Serilog.Context;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class OpenTelemetryDelegatingHandler : DelegatingHandler
{
    public OpenTelemetryDelegatingHandler()
    {
        InnerHandler = new HttpClientHandler();
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Log events raised during the send, including those from token enrichment, carry
        // SuppressLogging=true until the scope is disposed.
        using (LogContext.PushProperty("SuppressLogging", true))
        {
            if (App.ServiceProvider is null)
            {
                return new HttpResponseMessage();
            }

            // With no logged-in user, the token is requested for ToolbarUserPrincipal.Empty.
            var user = ToolbarUserPrincipal.Empty;
            var tokenProvider = App.ServiceProvider.GetRequiredService<ApiAccessTokenProvider>();
            var userStore = App.ServiceProvider.GetRequiredService<ILoggedInUserStore>();

            if (userStore.TryGetUserPrincipal(out var principal))
            {
                user = principal;
            }

            await tokenProvider.EnrichHttpRequestMessageAsync(user, request, cancellationToken).ConfigureAwait(false);

            if (request.Headers.Authorization == null)
            {
                return new HttpResponseMessage();
            }

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
