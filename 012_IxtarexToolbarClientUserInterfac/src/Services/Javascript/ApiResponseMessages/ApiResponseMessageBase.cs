/*
 * Base type for outgoing JSON responses. Each response is written with a type discriminator that
 * identifies its concrete subclass.
 */
namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiResponseMessages;

using System.Text.Json;
using System.Text.Json.Serialization;

[JsonPolymorphic]
[JsonDerivedType(typeof(ApiErrorResponse), ApiErrorResponse.TypeDiscriminator)]
[JsonDerivedType(typeof(ApiConnectionResponse), ApiConnectionResponse.TypeDiscriminator)]
[JsonDerivedType(typeof(ApiImportDocumentsAutomaticallyResponse), ApiImportDocumentsAutomaticallyResponse.TypeDiscriminator)]
public abstract class ApiResponseMessageBase
{
    public required string RequestId { get; init; }

    /// <summary>
    /// Although this method serialises through the base type, the polymorphic attributes still make
    /// it emit the registered subclass's discriminator and properties.
    /// </summary>
    public string ToJson()
    {
        return JsonSerializer.Serialize(this, JsonSerializationOptionsFactory.SerializerOptions);
    }
}
