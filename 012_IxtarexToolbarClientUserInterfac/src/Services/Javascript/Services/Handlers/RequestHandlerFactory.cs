/*
 * Picks the handler for an incoming request by asking each registered handler, in enumeration
 * order, whether it accepts the message. The first handler that accepts wins. A message no handler
 * accepts throws InvalidOperationException naming its runtime type.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Handlers;

internal class RequestHandlerFactory {
    private IEnumerable<IHandleAuthenticatedApiRequestMessages> _handlers;

    public RequestHandlerFactory(IEnumerable<IHandleAuthenticatedApiRequestMessages> handlers) {
        _handlers = handlers;
    }

    internal IHandleAuthenticatedApiRequestMessages CreateHandler(ApiRequestMessageBase message) {
        // The handler sequence is walked again on each call.
        var handler = _handlers.FirstOrDefault(x => x.Accepts(message));

        return handler
            ?? throw new InvalidOperationException("No handler found for message type " + message.GetType().Name);
    }
}
