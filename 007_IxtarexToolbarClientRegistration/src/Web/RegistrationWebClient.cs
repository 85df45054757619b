using System.Net;
using System.Net.Http.Json;
using Ardalis.GuardClauses;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Ixtarex.Toolbar.Client.Registration.Web;

/// <summary>
/// A component for communicating with a service plane to initiate the client registration process.
///
/// This component mimics a web browser manually posting form data to a given web site.
/// </summary>
public class RegistrationWebClient
{
    /// <summary>
    /// The path within the service plane that is responsible for starting the registration process
    /// with the data sent to it by this instance.
    /// </summary>
    private const string RegistrationPath = "client/registration";

    /// <summary>
    /// A client is created per call and disposed afterwards; the base address the relative path
    /// resolves against must come from the factory configuration.
    /// </summary>
    private readonly IHttpClientFactory _clientFactory;

    private readonly ILogger<RegistrationWebClient> _logger;

    /// <summary>
    /// Constructs a new instance using the <see cref="IHttpClientFactory"/> provided.
    /// 
    /// The reason for lazily creating a <see cref="HttpClient"/> is due to it being disposable.
    /// </summary>
    public RegistrationWebClient(IHttpClientFactory clientFactory, ILogger<RegistrationWebClient>? logger)
    {
        this._clientFactory = Guard.Against.Null(clientFactory);
        this._logger = logger ?? new Microsoft.Extensions.Logging.Abstractions.NullLogger<RegistrationWebClient>();
    }

    /// <summary>
    /// Starts the registration process using the form validation instance provided.
    /// </summary>
    public async Task SendAsync(RegisterClientRequestModel requestModel, CancellationToken cancellationToken)
    {
        try
        {
            using (var client = this._clientFactory.CreateClient())
            {
                this._logger.LogInformation("Sending HTTP POST request to {Path}", RegistrationPath);

                // RegistrationPath is relative, so the factory's client needs a BaseAddress or the
                // post throws.
                var httpResponse = await client.PostAsJsonAsync(RegistrationPath, requestModel, cancellationToken);

                this._logger.LogInformation("Completed HTTP POST request to {Path} with status code {StatusCode}", RegistrationPath, httpResponse.StatusCode);

                // Any non-2xx status is treated as a server error; the response body is not read
                // or logged.
                if (httpResponse.IsSuccessStatusCode)
                {
                    this._logger.LogDebug("HTTP response code indicated success.");
                }
                else
                {
                    this._logger.LogError("HTTP response code indicated failure so throwing appropriate exception to match response code {StatusCode}", httpResponse.StatusCode);

                    throw new ServerErrorResponseException(httpResponse.StatusCode);
                }
            }
        }
        catch (HttpRequestException ex)
        {
            // HttpRequestException covers network-level failures such as DNS or connection
            // refusal, which are reported as the server being unavailable.
            this._logger.LogError(ex, "Failed to send Post request to registration endpoint {Endpoint} as the server seems to be unavailable", RegistrationPath);

            throw new ServerUnavailableException("Failed to send Post request to client registration endpoint", ex);
        }
        catch (OperationCanceledException ex)
        {
            // Catches both HttpClient timeouts and caller cancellation, so a cancelled token is
            // reported as a timeout too.
            this._logger.LogError(ex, "Failed to communicate with the server due to a timeout");

            throw new ServerCommunicationTimeoutException();
        }
    }
}

/// <summary>
/// Base type for every exception SendAsync raises for transport or response failures, letting
/// callers catch them in one place.
/// </summary>
public abstract class RegistrationWebServerException : Exception
{
    protected RegistrationWebServerException(string message)
        : base(message)
    {
    }

    protected RegistrationWebServerException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// Indicates that the cancellation token provided timed out before <see cref="RegistrationWebClient.SendAsync"/> could return successfully.
/// </summary>
public class ServerCommunicationTimeoutException : RegistrationWebServerException
{
    public ServerCommunicationTimeoutException()
        : base("The request could not be completed as communication with the server timed out before a response was returned.")
    {
    }
}

/// <summary>
/// Indicates that the HTTP response code returned indicates an error so no further retries should occur as something went wrong
/// during processing at the server, typically the response returned indicates bad input.
/// </summary>
public class ServerErrorResponseException : RegistrationWebServerException
{
    public HttpStatusCode StatusCode { get; }

    public ServerErrorResponseException(HttpStatusCode statusCode)
        : base("The request could not be completed as the server returned an error response.")
    {
        StatusCode = statusCode;
    }
}

public class ServerUnavailableException : RegistrationWebServerException
{
    public ServerUnavailableException(string message)
        : base(message)
    {
    }

    public ServerUnavailableException(string message, Exception ex)
        : base(message, ex)
    {
    }
}
