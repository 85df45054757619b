namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services;

/// <summary>
/// Answers a message that a widget's web page posted; null means no answer is sent.
/// </summary>
public interface IWebMessageHandler
{
    Task<string?> HandleAsync(string requestAsJson, Widget widget, Uri requestSource, CancellationToken cancellationToken);
}
