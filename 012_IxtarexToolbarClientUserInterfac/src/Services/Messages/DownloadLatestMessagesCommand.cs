using MediatR;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

/// <summary> A command to download the latest messages from the server. </summary>
public record DownloadLatestMessagesCommand : INotification;
