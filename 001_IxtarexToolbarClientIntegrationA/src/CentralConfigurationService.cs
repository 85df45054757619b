/*
 * Fetches encounter import XML and a configuration response from a central web server over HTTP,
 * and returns each outcome as a Result. Each public method builds a request with a relative path
 * and passes it to SendRequestAsync. That method creates a client from the factory, lets the token
 * provider add the user's credentials, sends the request and requires a success status.
 * Configuration responses are served from a shared cache when one is present and are stored there
 * after a successful read; encounter XML is never cached. Transport errors, non-success statuses
 * and cancellation inside SendRequestAsync all surface as one generic failure message.
 */
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.Integration.Authentication;
using Ixtarex.Toolbar.Client.Web.Models.Altatec;
using Ixtarex.Toolbar.Client.Web.Models.Altatec.v3;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.Integration.Altatec
{
    public class CentralConfigurationService
    {
        private readonly IHttpClientFactory _clientFactory;
        private readonly ApiAccessTokenProvider _accessTokenProvider;
        private readonly AltatecConfigurationResponseCache _altatecConfigurationResponseCache;
        private readonly ILogger<CentralConfigurationService> _logger;

        public CentralConfigurationService(IHttpClientFactory clientFactory,
            ApiAccessTokenProvider accessTokenProvider,
            AltatecConfigurationResponseCache altatecConfigurationResponseCache,
            ILogger<CentralConfigurationService> logger)
        {
            _clientFactory = Guard.Against.Null(clientFactory, nameof(clientFactory));
            _accessTokenProvider = Guard.Against.Null(accessTokenProvider, nameof(accessTokenProvider));
            _altatecConfigurationResponseCache = Guard.Against.Null(altatecConfigurationResponseCache, nameof(altatecConfigurationResponseCache));
            // A null logger falls back to NullLogger, so the logging calls below never need null
            // checks.
            _logger = logger ?? new NullLogger<CentralConfigurationService>();
        }

        public async Task<Result<string>> GetImportEncounterXmlAsync(ToolbarUserPrincipal user,
            AltatecEncounterRequestV2 payload,
            CancellationToken cancellationToken)
        {
            _ = Guard.Against.Null(user, nameof(user));
            _ = Guard.Against.Null(payload, nameof(payload));

            try
            {
                // The path is relative, so it resolves against the client's base address. If the
                // client has none, SendAsync throws InvalidOperationException, which the catch
                // below turns into a failure.
                var request = new HttpRequestMessage(HttpMethod.Post, "altatec/v2/encounter");
                request.Content = JsonContent.Create(payload);

                var httpResult = await SendRequestAsync(user, request, cancellationToken).ConfigureAwait(false);
                if (httpResult.IsFailure)
                {
                    // ConvertFailure carries the error message from the HTTP result into a
                    // Result<string>.
                    return httpResult.ConvertFailure<string>();
                }

                // The body is returned as-is, with no check that it is XML. An empty body yields a
                // success holding an empty string.
                var result = await httpResult.Value.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

                // The string converts implicitly to a successful Result<string>.
                return result;
            }
            catch (InvalidOperationException x)
            {
                return Result.Failure<string>(x.Message);
            }
        }

        /// <summary>
        /// Works the same way as the V2 overload, but takes a V3 payload and posts it to the v3
        /// path.
        /// </summary>
        public async Task<Result<string>> GetImportEncounterXmlAsync(ToolbarUserPrincipal user,
            AltatecEncounterRequestV3 payload,
            CancellationToken cancellationToken)
        {
            _ = Guard.Against.Null(user, nameof(user));
            _ = Guard.Against.Null(payload, nameof(payload));

            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "altatec/v3/encounter");
                request.Content = JsonContent.Create(payload);

                var httpResult = await SendRequestAsync(user, request, cancellationToken).ConfigureAwait(false);
                if (httpResult.IsFailure)
                {
                    return httpResult.ConvertFailure<string>();
                }

                var result = await httpResult.Value.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

                return result;
            }
            catch (InvalidOperationException x)
            {
                return Result.Failure<string>(x.Message);
            }
        }

        /// <summary>
        /// The cache is read without reference to the user, so a configuration fetched for one user
        /// is returned to any later caller until the cache stops returning it.
        /// </summary>
        public virtual async Task<Result<AltatecConfigurationResponse>> GetConfigurationAsync(ToolbarUserPrincipal user, CancellationToken cancellationToken)
        {
            var cachedItem = _altatecConfigurationResponseCache.Get();
            if (cachedItem is not null)
            {
                _logger.LogDebug("AltatecConfigurationResponse located in cache, cached value will be returned");
                return Result.Success(cachedItem);
            }

            try
            {
                _logger.LogDebug("AltatecConfigurationResponse cache miss, querying central web server");
                var request = new HttpRequestMessage(HttpMethod.Get, "altatec/configuration");

                var httpResult = await SendRequestAsync(user, request, cancellationToken).ConfigureAwait(false);
                if (httpResult.IsFailure)
                {
                    _logger.LogInformation("AltatecConfigurationResponse request to central web server failed with error {Error}", httpResult.Error);
                    return httpResult.ConvertFailure<AltatecConfigurationResponse>();
                }

                var response = await httpResult.Value.Content.ReadFromJsonAsync<AltatecConfigurationResponse>(cancellationToken).ConfigureAwait(false);
                // Deserialization can produce null, for example when the body is the JSON literal
                // null. That case is reported as a failure instead of being cached.
                if (response is null)
                {
                    _logger.LogInformation("AltatecConfigurationResponse failed to be read from central web server");
                    return Result.Failure<AltatecConfigurationResponse>("Could not process the response from the central configuration service.");
                }

                _logger.LogDebug("Caching and returning AltatecConfigurationResponse read from central web server");
                // Only a successfully deserialized response is cached, so a failed fetch is
                // retried on the next call.
                _altatecConfigurationResponseCache.Add(response);
                return Result.Success(response);
            }
            catch (InvalidOperationException x)
            {
                return Result.Failure<AltatecConfigurationResponse>(x.Message);
            }
        }

        // Private Methods

        private async Task<Result<HttpResponseMessage>> SendRequestAsync(ToolbarUserPrincipal user,
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            try
            {
                using var client = _clientFactory.CreateClient();

                // Credentials for the given user are added to the request before it is sent.
                await _accessTokenProvider.EnrichHttpRequestMessageAsync(user, request, cancellationToken).ConfigureAwait(false);

                var result = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
                // Any non-2xx status, such as 401 or 500, throws HttpRequestException here, so it
                // is handled by the same catch as transport errors.
                result.EnsureSuccessStatusCode();

                return result;
            }
            catch (HttpRequestException x)
            {
                _logger.LogError(x, "Failed to successfully send request to central web server");
            }
            catch (OperationCanceledException x)
            {
                // This catches both an HttpClient timeout and cancellation through the caller's
                // token. Both become a failed Result instead of an exception.
                _logger.LogError(x, "Timeout/Cancellation occurred sending request to central web server");
            }

            // Reached only after one of the catches. The specific exception is written to the log
            // but is not included in the returned error.
            return Result.Failure<HttpResponseMessage>("Failed to make successful request to central web server");
        }
    }
}
