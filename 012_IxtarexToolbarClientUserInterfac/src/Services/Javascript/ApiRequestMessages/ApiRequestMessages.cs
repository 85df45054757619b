/*
 * Defines the incoming API request messages. JSON is deserialised polymorphically into one of
 * three subclasses, chosen by the type discriminator registered on the base class. Create throws
 * on invalid JSON, on a JSON null and on unknown types, and TryCreate turns any such exception
 * into false. As<T> narrows a parsed message to the subclass the caller expects.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript.ApiRequestMessages;

/// <summary>
/// Base class for all API requests.
/// </summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(ApiConnectionRequest), ApiConnectionRequest.TypeDiscriminator)]
[JsonDerivedType(typeof(ApiImportStandardDocumentsRequest), ApiImportStandardDocumentsRequest.TypeDiscriminator)]
[JsonDerivedType(typeof(ApiImportDocumentsAutomaticallyRequest), ApiImportDocumentsAutomaticallyRequest.TypeDiscriminator)]
public abstract class ApiRequestMessageBase
{
    public required string ConnectionId { get; set; }

    public required string RequestId { get; set; }

    public required string Token { get; set; }
    public int? Timeout { get; set; }
    /// <summary>
    /// This value is stamped when the object is constructed, that is at deserialisation time. It
    /// has only a getter, so it is not read from the incoming JSON.
    /// </summary>
    public DateTimeOffset EffectiveTime { get; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// When this returns false, message is null despite its non-nullable type, so callers must
    /// check the return value before using it.
    /// </summary>
    public static bool TryCreate(string json, out ApiRequestMessageBase message)
    {
        message = null!;
        try
        {
            message = ApiRequestMessageBase.Create(json);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// A message of another subclass throws InvalidCastException here instead of yielding null.
    /// </summary>
    public T As<T>() where T : ApiRequestMessageBase
    {
        if (this is not T result)
        {
            throw new InvalidCastException($"Cannot cast {nameof(ApiRequestMessageBase)} to {typeof(T)}.");
        }

        return result;
    }

    public static ApiRequestMessageBase Create(string json)
    {
        // A JSON literal null deserialises to null and is turned into a JsonException here, so a
        // caller gets either a message or an exception.
        return JsonSerializer.Deserialize<ApiRequestMessageBase>(json, JsonSerializationOptionsFactory.SerializerOptions) ?? throw new JsonException("Failed to deserialize ApiRequestMessage from JSON.");
    }
}

public class ApiConnectionRequest : ApiRequestMessageBase
{
    /// <summary>
    /// The discriminator strings in this file are the ones registered on ApiRequestMessageBase.
    /// Changing one changes which JSON payloads map to that subclass.
    /// </summary>
    public const string TypeDiscriminator = "v1/connection.create";

    [Required]
    public required string EncryptionKey { get; set; } = null!;
}

public class ApiImportStandardDocumentsRequest : ApiRequestMessageBase
{
    public const string TypeDiscriminator = "v1/connection.documents.import.standard";
    public required string MessageId { get; set; } = null!;
}

public class ApiImportDocumentsAutomaticallyRequest : ApiRequestMessageBase
{
    public const string TypeDiscriminator = "v1/connection.documents.import.automatic";
    public required string MessageId { get; set; } = null!;
}
