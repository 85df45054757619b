/*
 * Success reply to an automatic import request; the optional message is passed through from the
 * import use case's result.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

public class ApiImportDocumentsAutomaticallyResponse : ApiResponseMessageBase {
    public const string TypeDiscriminator = "v1/connection.documents.import.automatic.success";

    public string? UserFacingMessage { get; init; }
}
