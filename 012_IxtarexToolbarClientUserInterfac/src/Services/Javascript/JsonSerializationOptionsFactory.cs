/*
 * Provides one shared JSON options instance that writes camelCase property names and matches
 * property names case-insensitively when reading.
 */
using System.Text.Json;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Javascript;

internal static class JsonSerializationOptionsFactory
{
    private static JsonSerializerOptions CreateOptions()
        => new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        };

    public static JsonSerializerOptions SerializerOptions { get; } = CreateOptions();
}
