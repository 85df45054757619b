/*
 * Routes the host's Microsoft logging to Serilog, building the logger inside a ConfigureLogging
 * callback so it can read host configuration. Every logger writes to a daily rolling file and
 * drops events that carry a SuppressLogging property. It also applies any Serilog settings found
 * in configuration. When both an OTLP endpoint and an API key are configured, events at
 * Information level and above are also sent to an OpenTelemetry sink. The one-argument overload
 * places the log file in the application base directory.
 */
using Ardalis.GuardClauses;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;




namespace Ixtarex.Toolbar.Client.UserInterface.Infrastructure;







internal static class SerilogHostBuilderExtensions
{


    







    public static IHostBuilder ConfigureSerilog(this IHostBuilder builder, string fileName)
    { 
        // AppContext.BaseDirectory is the folder the application runs from.
        return ConfigureSerilog(builder, AppContext.BaseDirectory, fileName);
    }


    









    public static IHostBuilder ConfigureSerilog(this IHostBuilder builder, string directory, string fileName)
    {
        // The guards throw before anything is registered, so a bad argument never leaves logging
        // half-configured.
        Guard.Against.Null(builder, nameof(builder));
        Guard.Against.NullOrWhiteSpace(directory, nameof(directory));
        Guard.Against.NullOrWhiteSpace(fileName, nameof(fileName));

        var logFilePath = Path.Combine(directory, fileName);

        // Runs when the host builds, after configuration is available, not at the time this method
        // is called.
        builder.ConfigureLogging((ctx,loggingBuilder) =>
        {
            var configuration = ctx.Configuration;
            // Debug is set before ReadFrom.Configuration, so a minimum level in configuration
            // overrides it. The file keeps at most 31 files and none older than 3 days, whichever
            // limit removes files first. With a 1 GiB size limit and no rollOnFileSizeLimit,
            // events beyond that size in one day are not written to that file.
            var loggerConfiguration = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .Enrich.With<AppMetadataLogEnricher>()
                .Filter.ByExcluding((logEvent) =>
                {
                    // Any event with the property is dropped, whatever its value.
                    return logEvent.Properties.ContainsKey("SuppressLogging");
                })
                .MinimumLevel.Debug()
                .ReadFrom.Configuration(configuration)
                .WriteTo.File(logFilePath, 
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}",
                    retainedFileCountLimit: 31, 
                    rollingInterval: RollingInterval.Day, 
                    fileSizeLimitBytes: (long)Math.Pow(1024,3), /* 1,073,741,824 */
                    retainedFileTimeLimit: TimeSpan.FromDays(3));
           

            // Get OpenTelemetry configuration from environment
            string? openTelemetryEndpoint          = configuration["IXTAREX_OTEL_EXPORTER_OTLP_ENDPOINT"];
            // Same keys as the tracing setup, so a single set of settings drives both logs and
            // traces.
            string? openTelemetryBatchTimeoutString= configuration["IXTAREX_OTEL_BSP_TIMEOUT"];
            string? openTelemetryBatchSizeString   = configuration["IXTAREX_OTEL_BSP_MAX_EXPORT_BATCH_SIZE"];
            string? openTelemetryQueueSizeString   = configuration["IXTAREX_OTEL_BSP_MAX_QUEUE_SIZE"];
            string? seqApiKey                      = configuration["IXTAREX_SEQ_API_KEY"];


            // Configure Serilog OpenTelemetry sink
            if (!string.IsNullOrWhiteSpace(openTelemetryEndpoint) && !string.IsNullOrWhiteSpace(seqApiKey))
            {
                // Both the endpoint and the key must be non-blank here, while tracing needs only
                // the endpoint, so traces can be exported without logs.
                loggerConfiguration.WriteTo.OpenTelemetry(options =>
                {
                    // Computed inside the options callback, with the same fallback string as the
                    // tracing setup.
                    var serviceVersion = typeof(SerilogHostBuilderExtensions).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";
                    
                    options.Endpoint = openTelemetryEndpoint;
                    options.Protocol = Serilog.Sinks.OpenTelemetry.OtlpProtocol.HttpProtobuf;
                    options.Headers.Add("X-Seq-ApiKey", seqApiKey);
                    // The sink gets its own handler instance, created directly rather than taken
                    // from the service container.
                    options.HttpMessageHandler = new OpenTelemetryDelegatingHandler();
                    options.ResourceAttributes.Add("service.name", "toolbar-desktop-client");
                    options.ResourceAttributes.Add("service.namespace", "conneQt");
                    // The same runtime identifier is used as the tracing resource's instance id,
                    // so logs and traces from one run can be matched.
                    options.ResourceAttributes.Add("service.instance.id", App.Metadata.RuntimeUniqueIdentifier);
                    options.ResourceAttributes.Add("service.version", serviceVersion);
                    // This applies only to this sink; the file still receives Debug events.
                    options.RestrictedToMinimumLevel = Serilog.Events.LogEventLevel.Information;

                    // Configure batching options from OpenTelemetry environment
                    if (TimeSpan.TryParse(openTelemetryBatchTimeoutString, out var batchTimeout))
                    {
                        // TryParse returns false for null, so a missing setting keeps the sink
                        // default. Here the timeout bounds buffering time, whereas tracing uses it
                        // as the exporter timeout.
                        options.BatchingOptions.BufferingTimeLimit = batchTimeout;
                    }

                    if (int.TryParse(openTelemetryBatchSizeString, out var batchSize))
                    {
                        // A missing or non-integer value keeps the sink default.
                        options.BatchingOptions.BatchSizeLimit = batchSize;
                    }

                    if (int.TryParse(openTelemetryQueueSizeString, out var queueSize))
                    {
                        // A missing or non-integer value keeps the sink default.
                        options.BatchingOptions.QueueLimit = queueSize;
                    }

                });
            }
            
            var logger = loggerConfiguration.CreateLogger();
            
            // dispose: true hands the logger to the logging provider, which disposes it and
            // flushes its sinks when the provider is disposed.
            loggingBuilder.AddSerilog(logger, dispose: true);
        });

        return builder;
    }
}
