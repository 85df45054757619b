/*
 * Success reply to a widget's connection request, carrying the access token and when it expires,
 * marked by its type discriminator string.
 */
#region

using System;

#endregion

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

public class ApiConnectionResponse : ApiResponseMessageBase {
    public const string TypeDiscriminator = "v1/connection.create.success";

    public new required string AccessToken { get; init; }
    public required DateTimeOffset ExpiresAt { get; init; }
}
