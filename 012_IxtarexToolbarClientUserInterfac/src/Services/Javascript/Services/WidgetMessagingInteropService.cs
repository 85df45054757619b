/*
 * Tracks, for one widget, whether web messages from its page may be passed on to the message
 * handler. The flag starts as the widget's RequiresWebMessaging setting and is reset to it on each
 * page navigation. Every navigation, script resource request and received message is then checked
 * against its own rule set. Any rule denying the resource, or any URI that can't be parsed, turns
 * messaging off until the next navigation, and messages are forwarded only while the flag is still
 * on after that check.
 */
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;

public class WidgetMessagingInteropService
{
    private readonly Widget _widget;
    private readonly IWebMessageHandler _apiMessageHandler;
    private readonly IReadOnlyCollection<IDetermineWebMessagingPermitted> _pageNavigationPermissions;
    private readonly IReadOnlyCollection<IDetermineWebMessagingPermitted> _webScriptResourcePermissions;
    private readonly IReadOnlyCollection<IDetermineWebMessagingPermitted> _webMessageReceivedPermissions;
    private bool _canSendWebMessages;

    public WidgetMessagingInteropService(
        Widget widget,
        IWebMessageHandler apiMessageHandler,
        IReadOnlyCollection<IDetermineWebMessagingPermitted> pageNavigationPermissions,
        IReadOnlyCollection<IDetermineWebMessagingPermitted> webScriptResourcePermissions,
        IReadOnlyCollection<IDetermineWebMessagingPermitted> webMessageReceivedPermissions
    )
    {
        _widget = widget;
        _apiMessageHandler = apiMessageHandler;
        _pageNavigationPermissions = pageNavigationPermissions;
        _webScriptResourcePermissions = webScriptResourcePermissions;
        _webMessageReceivedPermissions = webMessageReceivedPermissions;
        _canSendWebMessages = _widget.Requirements.RequiresWebMessaging;
    }

    public bool GetCanSendWebMessages()
        => _canSendWebMessages;

    public void HandleWebPageNavigation(string uri)
    {
        _canSendWebMessages = _widget.Requirements.RequiresWebMessaging;
        EvaluateWebResourceRequested(uri, _pageNavigationPermissions);
    }

    public void HandleWebScriptResourceRequested(string uri)
        => EvaluateWebResourceRequested(uri, _webScriptResourcePermissions);

    /// <summary>
    /// The sender's URL is checked first, so a message from a denied source is dropped and also
    /// blocks later messages until the next navigation.
    /// </summary>
    public async Task<string?> HandleWebMessageReceivedAsync(string sourceUrl, string webMessage)
    {
        EvaluateWebResourceRequested(sourceUrl, _webMessageReceivedPermissions);
        if (!_canSendWebMessages)
        {
            return null;
        }

        var sourceUri = new Uri(sourceUrl);
        return await _apiMessageHandler.HandleAsync(webMessage, _widget, sourceUri, CancellationToken.None).ConfigureAwait(false);
    }

    private void EvaluateWebResourceRequested(string? requestedResourceUri, IEnumerable<IDetermineWebMessagingPermitted> rules)
    {
        if (!TryParseUri(requestedResourceUri, out var requestedUri))
        {
            DisableWebMessaging();
            return;
        }

        EvaluateWebResourceRequested(requestedUri, rules);
    }

    private void EvaluateWebResourceRequested(Uri? requestedResourceUri, IEnumerable<IDetermineWebMessagingPermitted> rules)
    {
        // Once off, the flag stays off without evaluating any rules; only HandleWebPageNavigation
        // turns it back on.
        if (!_canSendWebMessages)
        {
            return;
        }

        if (!_widget.Requirements.RequiresWebMessaging)
        {
            DisableWebMessaging();
            return;
        }

        // A single rule returning WebMessagingDenied disables messaging; any other results leave
        // the flag as it was.
        var webMessagingDenied = rules.Any(x => x.DeterminePermissionBasedOnAccessedWebResource(requestedResourceUri) == WebResourceAccessedResult.WebMessagingDenied);
        if (webMessagingDenied)
        {
            DisableWebMessaging();
            return;
        }
    }

    /// <summary>
    /// Returns false for null, empty or whitespace text and for text the Uri constructor rejects,
    /// such as a relative path, since that constructor requires an absolute URI.
    /// </summary>
    private static bool TryParseUri(string? value, out Uri? result)
    {
        result = null;

        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        try
        {
            result = new Uri(value);
        }
        catch (Exception)
        {
        }

        return result is not null;
    }

    /// <summary>
    /// Synchronized locks on this instance while the flag is written.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void DisableWebMessaging() => _canSendWebMessages = false;
}
