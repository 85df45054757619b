/*
 * Error reply sent back for a request, pairing a machine-readable code with a readable message.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

public class ApiErrorResponse : ApiResponseMessageBase {
    public const string TypeDiscriminator = "v1/error";

    public required string ErrorCode    { get; init; }
    public required string ErrorMessage { get; init; }
}
