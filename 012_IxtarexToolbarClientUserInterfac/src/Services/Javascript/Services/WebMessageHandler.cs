/*
 * Processes one JSON message from a widget. It parses the message, validates its access token
 * against the widget and source URI, picks the response encryption, checks that a user is logged
 * in, and then dispatches to the handler chosen by the request handler factory. Failures before an
 * encryption is chosen return null, so the widget gets no reply, while a missing user yields an
 * encrypted error response. Processing runs under a timeout that is the larger of the configured
 * minimum and the timeout the message asks for, linked with the caller's token.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Ixtarex.Toolbar.Client.Authentication;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Authentication;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Encryption;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Handlers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;

internal class WebMessageHandler : IWebMessageHandler
{
    private readonly IValidateApiAccessTokens _accessTokenValidator;
    private readonly ResponseMessageEncryptionFactory _responseMessageEncryptionFactory;
    private readonly ILoggedInUserStore _loggedInUserStore;
    private readonly IOptionsMonitor<WidgetJavascriptOptions> _options;
    private readonly RequestHandlerFactory _handlerFactory;
    private readonly ILogger<WebMessageHandler> _logger;

    public WebMessageHandler(
        IValidateApiAccessTokens accessTokenValidator,
        ResponseMessageEncryptionFactory responseMessageEncryptionFactory,
        ILoggedInUserStore loggedInUserStore,
        IOptionsMonitor<WidgetJavascriptOptions> options,
        RequestHandlerFactory handlerFactory,
        ILogger<WebMessageHandler> logger
        )
    {
        _accessTokenValidator = accessTokenValidator;
        _responseMessageEncryptionFactory = responseMessageEncryptionFactory;
        _loggedInUserStore = loggedInUserStore;
        _options = options;
        _handlerFactory = handlerFactory;
        _logger = logger;
    }

    /// <summary>
    /// Returns the encrypted response string, or null when the message is dropped or the handler
    /// produces no response. Throws if the JSON text is null or whitespace, or if the widget or
    /// source is null.
    /// </summary>
    public async Task<string?> HandleAsync(string requestAsJson, Widget widget, Uri requestSource, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(requestAsJson);
        ArgumentNullException.ThrowIfNull(widget);
        ArgumentNullException.ThrowIfNull(requestSource);

        _logger.LogInformation("Processing web request message from widget `{WidgetName}`", widget.Name.Value);

        // A message that doesn't parse is dropped before its token is checked.
        if (!ApiRequestMessageBase.TryCreate(requestAsJson, out var parsedRequestMessage))
        {
            _logger.LogWarning("Failed to parse JSON message received from widget `{WidgetName}` as a valid API request message", widget.Name.Value);
            return null;
        }

        _logger.LogDebug("Received JSON message of type `{MessageType}` from widget `{WidgetName}`", parsedRequestMessage.GetType().Name, widget.Name.Value);

        // The timeout source is disposed when the method ends. The linked token fires when either
        // the timeout elapses or the caller cancels.
        using var cts = new CancellationTokenSource(CalculateMessageProcessingTimeout(parsedRequestMessage));
        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken);

        var tokenResult = await _accessTokenValidator.ValidateTokenAsync(parsedRequestMessage.Token, widget, requestSource, linkedCts.Token)
            .ConfigureAwait(false);
        if (tokenResult.IsFailure)
        {
            _logger.LogWarning(
                "Token received from widget `{WidgetName}` failed validation with error `{Error}`",
                widget.Name.Value,
                tokenResult.Error
            );
            return null;
        }

        IEncryptMessagesFromToolbar responseEncryption;
        // A connection request creates its encryption from the validated token's expiry. Any other
        // message type is answered only if the factory's Get finds an encryption for it, and is
        // dropped otherwise.
        if (parsedRequestMessage is ApiConnectionRequest connectionRequest)
        {
            responseEncryption = _responseMessageEncryptionFactory.Create(connectionRequest, tokenResult.Value.Expiry);
        }
        else if (_responseMessageEncryptionFactory.Get(parsedRequestMessage) is { HasValue: true } innerResponseMessageEncryption)
        {
            responseEncryption = innerResponseMessageEncryption.Value;
        }
        else
        {
            _logger.LogWarning("Failed to find a response encryption implementation for JSON message received from widget `{WidgetName}`", widget.Name.Value);
            return null;
        }

        // The user check comes after the encryption is chosen, so the no-user error can still be
        // sent back encrypted.
        if (!_loggedInUserStore.TryGetUserPrincipal(out var userPrincipal))
        {
            _logger.LogWarning("Unable to process JSON message received from widget `{WidgetName}` as no logged in user was found", widget.Name.Value);

            var noUserErrorResponse = ApiErrorResponseFactory.CreateNoLoggedInUserError(parsedRequestMessage);
            return responseEncryption.Encrypt(noUserErrorResponse);
        }

        var handler = _handlerFactory.CreateHandler(parsedRequestMessage);

        var context = new ApiMessageContext
        {
            Claims = tokenResult.Value.Claims,
            Expiry = tokenResult.Value.Expiry,
            Timestamp = parsedRequestMessage.EffectiveTime,
            Widget = widget,
            WidgetOrigin = requestSource,
        };

        var responseMessage = await handler.HandleAsync(parsedRequestMessage, context, userPrincipal, linkedCts.Token).ConfigureAwait(false);
        _logger.LogWarning("Completed processing JSON message `{MessageType}` received from widget `{WidgetName}`, has response to return is `{HasResponse}`", parsedRequestMessage.GetType().Name, widget.Name.Value, responseMessage is not null);

        // A null handler result means nothing is sent back.
        return responseMessage is null
            ? null
            : responseEncryption.Encrypt(responseMessage);
    }

    /// <summary>
    /// Never returns less than the configured minimum. With the default 5 seconds, a message
    /// Timeout of 2 gives 5 seconds and a Timeout of 30 gives 30 seconds, while a message without a
    /// Timeout gets the minimum.
    /// </summary>
    private TimeSpan CalculateMessageProcessingTimeout(ApiRequestMessageBase message)
    {
        var calculatedTimeout = _options.CurrentValue.RequestMessageMinimumTimeout;

        if (message.Timeout.HasValue)
        {
            // The message's Timeout value is taken as seconds.
            var messageTimeout = TimeSpan.FromSeconds(message.Timeout.Value);
            if (messageTimeout > calculatedTimeout)
            {
                calculatedTimeout = messageTimeout;
            }
        }

        return calculatedTimeout;
    }
}
