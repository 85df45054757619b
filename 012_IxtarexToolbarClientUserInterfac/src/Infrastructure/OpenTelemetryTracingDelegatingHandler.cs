/*
 * Does the same token enrichment as the App.ServiceProvider-based handler, but receives the user
 * store and token provider through the constructor and covers both synchronous and asynchronous
 * sends. The request is forwarded to the inner handler whether or not enrichment produced an
 * Authorization header. No InnerHandler is set here, so one has to be assigned before a send, or
 * the base DelegatingHandler throws.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;

using Serilog.Context;

namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

public class OpenTelemetryTracingDelegatingHandler : DelegatingHandler
{
    private readonly ILoggedInUserStore _userStore;
    private readonly ApiAccessTokenProvider _accessTokenProvider;

    public OpenTelemetryTracingDelegatingHandler(ILoggedInUserStore userStore, ApiAccessTokenProvider accessTokenProvider)
    {
        _userStore = userStore;
        _accessTokenProvider = accessTokenProvider;
    }

    protected override HttpResponseMessage Send(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Events logged while enriching and sending carry SuppressLogging=true.
        using (LogContext.PushProperty("SuppressLogging", true))
        {
            var user = ToolbarUserPrincipal.Empty;
            if (_userStore.TryGetUserPrincipal(out var principal))
            {
                user = principal;
            }

            // The synchronous path blocks on the async enrichment so the Authorization header is
            // in place before base.Send runs.
            _accessTokenProvider.EnrichHttpRequestMessageAsync(user, request, cancellationToken).GetAwaiter().GetResult();
            return base.Send(request, cancellationToken);
        }
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        using (LogContext.PushProperty("SuppressLogging", true))
        {
            var user = ToolbarUserPrincipal.Empty;
            if (_userStore.TryGetUserPrincipal(out var principal))
            {
                user = principal;
            }

            // Enrichment must finish before forwarding, since the inner handler sends the headers
            // as they stand.
            await _accessTokenProvider.EnrichHttpRequestMessageAsync(user, request, cancellationToken).ConfigureAwait(false);
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
