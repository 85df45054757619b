/*
 * Adds OpenTelemetry tracing to a generic host, reading its settings from host configuration
 * inside a ConfigureServices callback. When the OTLP endpoint setting is blank, or the endpoint
 * plus "/v1/traces" does not form a valid URI, the callback returns without registering anything.
 * Otherwise it registers a named HttpClient with a delegating handler and sets resource
 * attributes. It then traces activity sources matching a wildcard and instruments outgoing HTTP
 * calls aimed at the configured server base URL. Spans are exported over OTLP HTTP/protobuf with
 * an API-key header and optional batch settings.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Instrumentation.Http;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using System;



namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;





public static class OpenTelemetryTracingExtensions
{
    private static readonly string ServiceVersion = typeof(OpenTelemetryTracingExtensions).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";

    private const string ServiceName  = "toolbar-desktop-client";
    private const string ServiceNamespace = "conneQt";



    









    /// <summary>
    /// Tracing is registered only when IXTAREX_OTEL_EXPORTER_OTLP_ENDPOINT is set and forms a
    /// valid URI; otherwise the host is returned unchanged.
    /// </summary>
    public static IHostBuilder ConfigureOpenTelemetryTracing(this IHostBuilder builder)
    {

        // The work is deferred: configuration is read when the host builds its services, not when
        // this method runs, so the builder is returned before any check below happens.
        builder.ConfigureServices((ctx,services) =>
        {
            var configuration = ctx.Configuration;
            string? openTelemetryEndpoint          = configuration["IXTAREX_OTEL_EXPORTER_OTLP_ENDPOINT"];
            string? openTelemetryBatchTimeoutString= configuration["IXTAREX_OTEL_BSP_TIMEOUT"];
            string? openTelemetryBatchSizeString   = configuration["IXTAREX_OTEL_BSP_MAX_EXPORT_BATCH_SIZE"];
            string? openTelemetryQueueSizeString   = configuration["IXTAREX_OTEL_BSP_MAX_QUEUE_SIZE"];
            string? seqApiKey                      = configuration["IXTAREX_SEQ_API_KEY"];
            string? serverBaseUrl                  = configuration["conneqt:server:baseUrl"];

            // A missing or blank endpoint leaves tracing off entirely, and the host starts with no
            // OpenTelemetry registrations from this method.
            if (string.IsNullOrWhiteSpace(openTelemetryEndpoint))
            {
                return;
            }

            Uri fullEndpoint;
            try
            {
                // The traces path is appended by plain string concatenation, so the setting must
                // be the base endpoint; a relative or malformed result throws UriFormatException.
                fullEndpoint = new Uri(openTelemetryEndpoint + "/v1/traces");
            }
            catch (UriFormatException)
            {
                // An unusable endpoint turns tracing off silently; nothing is logged or rethrown.
                return;
            }

            // TryAdd keeps any handler registration already present rather than adding a second
            // one.
            services.TryAddTransient<OpenTelemetryTracingDelegatingHandler>();
            services.AddHttpClient("OtlpTraceExporter")
                .AddHttpMessageHandler<OpenTelemetryTracingDelegatingHandler>();
            
            services.AddOpenTelemetry()
                .ConfigureResource(resource => resource.AddService(ServiceName, 
                    ServiceNamespace,
                    ServiceVersion,
                    autoGenerateServiceInstanceId: true,
                    App.Metadata.RuntimeUniqueIdentifier))
                .WithTracing(tracing =>
                {
                    // The trailing wildcard matches every activity source whose name begins with
                    // that prefix.
                    tracing.AddSource("Ixtarex.Toolbar.*");
                    tracing.AddHttpClientInstrumentation(options =>
                    {
                        // Span names drop the query and fragment, so a GET to .../items?id=5 is
                        // shown as "GET .../items".
                        options.EnrichWithHttpRequestMessage = (activity, message) => activity.DisplayName = $"{message.Method} {message.RequestUri?.GetLeftPart(UriPartial.Path)}";
                        options.FilterHttpRequestMessage = (request) =>
                        {
                            // Only requests whose absolute URI starts with the server base URL are
                            // traced, compared case-insensitively; requests to the OTLP endpoint
                            // itself are excluded so the exporter does not trace its own uploads.
                            var uri = request.RequestUri?.AbsoluteUri;
                            if (string.IsNullOrWhiteSpace(uri))
                            {
                                // A request with no URI is never traced.
                                return false;
                            }
                            return uri.StartsWith(serverBaseUrl, StringComparison.OrdinalIgnoreCase)
                                   && !uri.StartsWith(openTelemetryEndpoint, StringComparison.OrdinalIgnoreCase);
                        };
                    });
                    tracing.AddOtlpExporter(options =>
                    {
                        // Uses the URI validated above, which already includes the traces path.
                        options.Endpoint = fullEndpoint;
                        options.Protocol = OtlpExportProtocol.HttpProtobuf;
                        // The header is passed as a single "name=value" string; a missing key
                        // leaves the value empty.
                        options.Headers = "X-Seq-ApiKey="+ seqApiKey;
                        // The timeout uses TimeSpan format, so "00:00:30" becomes 30000 ms; the
                        // int cast drops fractional milliseconds, and an unparsable value keeps
                        // the exporter default.
                        if (!string.IsNullOrWhiteSpace(openTelemetryBatchTimeoutString) 
                            && TimeSpan.TryParse(openTelemetryBatchTimeoutString, out var batchTimeout))
                        {
                            options.BatchExportProcessorOptions.ExporterTimeoutMilliseconds = (int)batchTimeout.TotalMilliseconds;
                        }

                        if (!string.IsNullOrWhiteSpace(openTelemetryBatchSizeString) 
                            && int.TryParse(openTelemetryBatchSizeString, out var batchSize))
                        {
                            // A non-integer setting is ignored and the default batch size stays.
                            options.BatchExportProcessorOptions.MaxExportBatchSize = batchSize;
                        }

                        if (!string.IsNullOrWhiteSpace(openTelemetryQueueSizeString) 
                            && int.TryParse(openTelemetryQueueSizeString, out var queueSize))
                        {
                            // A non-integer setting is ignored and the default queue size stays.
                            options.BatchExportProcessorOptions.MaxQueueSize = queueSize;
                        }
                    });});
        });


        // The same builder is returned so calls can be chained.
        return builder;

    }
}
