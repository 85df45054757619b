/*
 * Drives the widget bridge directly with JSON strings shaped as a widget page would post them.
 * OpenAsync selects a widget through SelectWidgetUseCase and builds the interop service with the
 * same rule sets as the host window. It then navigates the service to the launch URL and returns
 * the page address and the signed token from the query. Each request carries a fixed connection
 * ID, a request ID made from its type, the token and one payload member. A null reply means the
 * bridge answered nothing. A connection.create must succeed before other requests get answers.
 */
using System.Text.Json;
using System.Web;
using Ixtarex.Toolbar.Client.Services.Server;
using Ixtarex.Toolbar.Client.Services.Widgets;
using Ixtarex.Toolbar.Client.UseCases.SelectWidget;
using Ixtarex.Toolbar.Client.UserInterface.Events;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;
using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Rules;
using Microsoft.Extensions.Options;

namespace Ixtarex.Toolbar.Client.UserInterface.Tests;

/// <summary>
/// The widget page's JavaScript bridge: WidgetMessagingInteropService with the rules WidgetHostWindowService gives
/// it, the program's WebMessageHandler, the token the server signed into the widget's launch URL.
/// </summary>
public class WidgetBridgeTests
{
    [Fact]
    public async Task A_widget_page_connects_with_its_token_and_imports_documents()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.LoginAsync();
        var (bridge, page, token) = await OpenAsync(program, "Notes");

        // The success reply echoes the request ID and returns the same token as its access token.
        var connected = Json(await bridge.HandleWebMessageReceivedAsync(page, Request("v1/connection.create", token, "encryptionKey", "k")));
        Assert.Equal(("v1/connection.create.success", "r-v1/connection.create", token),
            (connected.GetProperty("$type").GetString(), connected.GetProperty("requestId").GetString(), connected.GetProperty("accessToken").GetString()));

        var automatic = Json(await bridge.HandleWebMessageReceivedAsync(page, Request("v1/connection.documents.import.automatic", token, "messageId", "im-1")));
        Assert.Equal("v1/connection.documents.import.automatic.success", automatic.GetProperty("$type").GetString());
        // The automatic import marks the seeded message COMPLETED on the simulated server.
        Assert.Equal("COMPLETED", program.ServerState.Seed.Messages.Single(x => x.MessageId == "im-1").Status);

        // A standard import opens the preview for the user and answers nothing.
        Assert.Null(await bridge.HandleWebMessageReceivedAsync(page, Request("v1/connection.documents.import.standard", token, "messageId", "m-1")));
        Assert.Equal("m-1", Assert.Single(program.Windows.Of<MessageSelectedForPreviewEvent>()).Message.Id.Value);
    }

    [Fact]
    public async Task Messaging_stops_for_insecure_or_foreign_resources_until_the_next_page_and_never_starts_for_widgets_without_it()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.LoginAsync();
        var (bridge, page, token) = await OpenAsync(program, "Notes");
        var connect = Request("v1/connection.create", token, "encryptionKey", "k");

        // A script from a host outside the permitted list turns messaging off, and it stays off
        // until the next navigation turns it back on.
        bridge.HandleWebScriptResourceRequested("https://scripts.elsewhere.example/x.js");
        Assert.Null(await bridge.HandleWebMessageReceivedAsync(page, connect));
        bridge.HandleWebPageNavigation(page);
        Assert.NotNull(await bridge.HandleWebMessageReceivedAsync(page, connect));

        // An http page address fails the secure-resource rule and leaves messaging off. A
        // navigation target that does not parse keeps it off as well.
        Assert.Null(await bridge.HandleWebMessageReceivedAsync(page.Replace("https:", "http:"), connect));
        Assert.False(bridge.GetCanSendWebMessages());
        bridge.HandleWebPageNavigation("not a uri");
        Assert.False(bridge.GetCanSendWebMessages());

        // The server's News widget does not ask for web messaging.
        var plain = program.Get<IWidgetService>().GetAvailableWidgets().Single(x => x.Name.Value == "News");
        var closed = Bridge(program, plain, new Uri(page));
        // Even after navigation, a widget that does not ask for messaging answers nothing.
        closed.HandleWebPageNavigation(page);
        Assert.Null(await closed.HandleWebMessageReceivedAsync(page, connect));
    }

    [Fact]
    public async Task Bad_tokens_and_requests_before_connecting_get_no_answer_and_failures_after_it_get_their_error()
    {
        await using var program = await ProgramHost.StartAsync(systmOne: true);
        await program.LoginAsync();
        var (bridge, page, token) = await OpenAsync(program, "Notes");
        var (_, _, newsToken) = await OpenAsync(program, "News");
        var connect = Request("v1/connection.create", token, "encryptionKey", "k");

        // Before connecting, four requests get no reply: a token signed for another widget, a
        // token with its last four characters altered, a non-connect request and an unknown type.
        // The message stays PENDING.
        Assert.Null(await bridge.HandleWebMessageReceivedAsync(page, Request("v1/connection.create", newsToken, "encryptionKey", "k")));
        Assert.Null(await bridge.HandleWebMessageReceivedAsync(page, Request("v1/connection.create", token[..^4] + "AAAA", "encryptionKey", "k")));
        Assert.Null(await bridge.HandleWebMessageReceivedAsync(page, Request("v1/connection.documents.import.automatic", token, "messageId", "im-1")));
        Assert.Null(await bridge.HandleWebMessageReceivedAsync(page, """{ "$type": "v1/unknown", "requestId": "r" }"""));
        Assert.Equal("PENDING", program.ServerState.Seed.Messages.Single(x => x.MessageId == "im-1").Status);

        Assert.NotNull(await bridge.HandleWebMessageReceivedAsync(page, connect));
        // After connecting, failures come back as v1/error replies, and an unknown message ID
        // gives internal-error.
        Assert.Equal("internal-error", Error(await bridge.HandleWebMessageReceivedAsync(page, Request("v1/connection.documents.import.automatic", token, "messageId", "m-404"))));
        await program.SystmOne!.DisposeAsync();
        await Task.Delay(300); // past the desktop user cache (0.1 s in ProgramHost)
        // With the local system gone, connecting again reports local-system-connection-error.
        Assert.Equal("local-system-connection-error", Error(await bridge.HandleWebMessageReceivedAsync(page, connect)));
        await program.Get<LoggedInUserStore>().LogoutAsync(CancellationToken.None);
        // After logout, the same connect request reports no-logged-in-user.
        Assert.Equal("no-logged-in-user", Error(await bridge.HandleWebMessageReceivedAsync(page, connect)));
    }

    /// <summary>
    /// Returns the errorCode of a v1/error reply and null for any other type. A null reply fails
    /// the test inside Json.
    /// </summary>
    private static string? Error(string? reply) =>
        Json(reply) is var json && json.GetProperty("$type").GetString() == "v1/error" ? json.GetProperty("errorCode").GetString() : null;

    /// <summary>Selects the widget as the toolbar does and opens its page.</summary>
    private static async Task<(WidgetMessagingInteropService Bridge, string Page, string Token)> OpenAsync(ProgramHost program, string name)
    {
        var widget = program.Get<IWidgetService>().GetAvailableWidgets().Single(x => x.Name.Value == name);
        Assert.True((await program.Get<SelectWidgetUseCase>().ExecuteAsync(widget, CancellationToken.None)).IsSuccess);
        var launch = program.Windows.Widgets.Last().LaunchUri;
        var bridge = Bridge(program, widget, launch);
        bridge.HandleWebPageNavigation(launch.ToString());
        // GetLeftPart drops the query, so Page is the bare address the page posts from.
        return (bridge, launch.GetLeftPart(UriPartial.Path), HttpUtility.ParseQueryString(launch.Query)["token"]!);
    }

    /// <summary>The interop service as WidgetHostWindowService builds it.</summary>
    private static WidgetMessagingInteropService Bridge(ProgramHost program, Widget widget, Uri launch)
    {
        var baseUri = program.Get<IOptionsMonitor<ServerConfiguration>>().CurrentValue.BaseUrl;
        // Every rule set requires HTTPS and a host from the list given to it.
        IDetermineWebMessagingPermitted[] Rules(params Uri[] hosts) => [new WebResourceMustBeSecure(), new WebResourceDomainHostMustBeInPermittedList(hosts)];
        // Three rule sets are passed, and only the second also permits the server's base URL
        // besides the launch host.
        return new WidgetMessagingInteropService(widget, program.Get<IWebMessageHandler>(), Rules(launch), Rules(launch, baseUri), Rules(launch));
    }

    /// <summary>
    /// connectionId is fixed and requestId is r- plus the type, which the connect test expects
    /// echoed back.
    /// </summary>
    private static string Request(string type, string token, string member, string value) =>
        JsonSerializer.Serialize(new Dictionary<string, object>
        {
            // Longer than the 5 s minimum, for loaded test machines.
            ["$type"] = type, ["connectionId"] = "c-1", ["requestId"] = "r-" + type, ["token"] = token, [member] = value, ["timeout"] = 60,
        });

    /// <summary>
    /// Fails the test when the reply is null, before parsing.
    /// </summary>
    private static JsonElement Json(string? reply) => JsonDocument.Parse(Assert.IsType<string>(reply)).RootElement;
}
