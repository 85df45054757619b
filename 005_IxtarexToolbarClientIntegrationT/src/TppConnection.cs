/*
 * Sends XML request strings over TCP to a SystmOne process on the loopback address and turns the
 * one-line reply into a TppXmlReader or a typed Error. SendRequestAsync calls SendMessageAsync,
 * which opens a fresh connection for each message, writes the request plus a newline and reads
 * back a single line. Every exchange runs under a rate limiter that all instances share. Failures
 * inside SendRequestAsync do not escape as exceptions: they are logged and mapped to an ErrorType.
 * VerifyConnectionAsync only checks that the port accepts a connection.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Xml;
using Localisation = Ixtarex.Toolbar.Client.Integration.Tpp.Resources.Resources;

namespace Ixtarex.Toolbar.Client.Integration.Tpp;

public class TppConnection
{
    /// <summary>
    /// Static, so every TppConnection in the process shares this one limiter, built with a
    /// one-second interval.
    /// </summary>
    private static readonly RateLimiter RateLimiter = new(TimeSpan.FromSeconds(1));
    private readonly ILogger<TppConnection> _logger;

    /// <summary>
    /// All traffic goes to the local machine, and only the port varies from call to call.
    /// </summary>
    private static readonly IPAddress SystmOneIpAddress = IPAddress.Loopback;

    public record Error(ErrorType Type, string Message);

    /// <summary>
    /// Unknown covers TPP error responses that don't contain the refused-permission text.
    /// </summary>
    public enum ErrorType
    {
        Unknown,
        NoResponse,
        CommunicationError,
        ParseError,
        ProviderDisabled
    }

    public TppConnection(ILogger<TppConnection> logger) => _logger = logger;

    protected internal virtual async Task<Result> VerifyConnectionAsync(int port, CancellationToken cancellationToken)
    {
        // Connects and disposes the client at once without sending data. Only SocketException maps
        // to failure, so a cancelled token propagates to the caller.
        try
        {
            using TcpClient client = new();
            await client.ConnectAsync(SystmOneIpAddress, port, cancellationToken).ConfigureAwait(false);
        }
        catch (SocketException ex)
        {
            _logger.LogWarning(ex, "Failed to connect to SystmOne on port {Port}", port);
            return Result.Failure(Localisation.Diagnostics_PortNotFound);
        }

        return Result.Success();
    }

    /// <summary>
    /// Send an XMLRequest message to an SQL-base Third Party supplier using the Request/Response messaging pattern.
    /// </summary>
    internal async Task<Result<TppXmlReader, Error>> SendRequestAsync(
        string requestContent,
        SystmOneConnectionData connectionData,
        CancellationToken cancellationToken)
    {
        int clientPort = connectionData.ClientPortNumber;
        try
        {
            string responseContent = await SendMessageAsync(requestContent, clientPort, cancellationToken).ConfigureAwait(false);

            // ReadLineAsync yields null when the stream ends before any line arrives, so a closed
            // connection ends up here as NoResponse, just like a blank reply.
            if (string.IsNullOrWhiteSpace(responseContent))
            {
                string messageNoResponseContent = Localisation.TppMessagingNoContentResponse;
                _logger.LogError(messageNoResponseContent);

                return Result.Failure<TppXmlReader, Error>(new Error(ErrorType.NoResponse, messageNoResponseContent));
            }

            TppXmlReader result = new(responseContent);

            (bool isError, string errorMessage) = result.IsErrorResponse();
            if (isError)
            {
                _logger.LogError("Error received from TPP `{ErrorMessage}` with response content `{xml}`",
                    errorMessage,
                    responseContent);

                // The pattern is unanchored, so any error message containing this phrase is
                // classed as ProviderDisabled.
                const string providerDisablePattern = ".*has been refused connection permission by the SystmOne user";
                Regex providerDisabledPattern = new(providerDisablePattern);
                if (providerDisabledPattern.IsMatch(errorMessage))
                {
                    return Result.Failure<TppXmlReader, Error>(new Error(ErrorType.ProviderDisabled, errorMessage));
                }

                return Result.Failure<TppXmlReader, Error>(new Error(ErrorType.Unknown, errorMessage));
            }

            return Result.Success<TppXmlReader, Error>(result);
        }
        catch (SocketException ex)
        {
            // SocketException, IOException and InvalidOperationException all map to the same
            // CommunicationError, with the port logged.
            _logger.LogError(ex,
                "Encountered error attempting to communicate with local TCP socket on port {Port}",
                clientPort);

            return Result.Failure<TppXmlReader, Error>(new Error(ErrorType.CommunicationError,
                Localisation.TppMessagingCommunicationError));
        }
        catch (IOException ex)
        {
            _logger.LogError(ex,
                "Encountered error attempting to communicate with local TCP socket on port {Port}",
                clientPort);

            return Result.Failure<TppXmlReader, Error>(new Error(ErrorType.CommunicationError,
                Localisation.TppMessagingCommunicationError));
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex,
                "Encountered error attempting to communicate with local TCP socket on port {Port}",
                clientPort);

            return Result.Failure<TppXmlReader, Error>(new Error(ErrorType.CommunicationError,
                Localisation.TppMessagingCommunicationError));
        }
        catch (XmlException ex)
        {
            // Any XmlException thrown inside the try maps to ParseError rather than
            // CommunicationError.
            _logger.LogError(ex, "Failed to parse TPP request message as valid XML");

            return Result.Failure<TppXmlReader, Error>(new Error(ErrorType.ParseError,
                Localisation.TppMessagingParseError));
        }
        catch (Exception ex)
        {
            // Catches everything else, including OperationCanceledException from a cancelled
            // token, and reports it as CommunicationError instead of rethrowing.
            _logger.LogError(ex, "Failed to successfully communicate with SystmOne");

            return Result.Failure<TppXmlReader, Error>(new Error(ErrorType.CommunicationError, Localisation.TppMessagingCommunicationError));
        }
    }

    protected internal virtual async Task<string> SendMessageAsync(
        [StringSyntax("xml")] string request,
        int clientPort,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug(
            "Sending message to TPP with payload:\n{Payload}",
            request
        );

        // A new TcpClient for each invocation means no connection state carries over between
        // messages. The usings dispose the reader, writer, stream and client in reverse order when
        // the method returns.
        async Task<string> MessageAction(CancellationToken ct)
        {
            using var tcpClient = new TcpClient();
            await tcpClient.ConnectAsync(SystmOneIpAddress, clientPort, ct).ConfigureAwait(false);
            await using NetworkStream stream = tcpClient.GetStream();
            await using StreamWriter writer = new(stream);

            // With AutoFlush off, the request and its newline terminator go out together on the
            // explicit FlushAsync, before reading starts.
            writer.AutoFlush = false;
            await writer.WriteAsync(string.Concat(request, "\n")).ConfigureAwait(false);
            await writer.FlushAsync(ct).ConfigureAwait(false);

            using StreamReader reader = new(stream);
            // Only the first line of the reply is read, so a response spanning several lines is
            // cut at the first newline.
            var response = await reader.ReadLineAsync(ct).ConfigureAwait(false);

            _logger.LogDebug("Received response from TPP:\n{Response}", response);

            return response;
        }

        // Handed to the limiter as its callback for when a request is held back. It only logs.
        void ThrottledAction() => _logger.LogDebug("Rate limit for TPP requests reached. Retrying...");

        return await RateLimiter.RateLimitAsync(MessageAction, cancellationToken, ThrottledAction).ConfigureAwait(false);
    }
}
