using Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.Services.Encryption;

/// <summary>
/// Turns a response message into the text sent back to the widget's web page.
/// </summary>
public interface IEncryptMessagesFromToolbar
{
    string Encrypt(ApiResponseMessageBase message);
}
