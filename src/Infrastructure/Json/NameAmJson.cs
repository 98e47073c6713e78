using System.Text.Json;
using System.Text.Json.Serialization;
using Renrelia.Hostpanel.Plugins.NameAm.Domain;
using Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Json;

/// <summary>The one place bodies are written and parsed, so every call speaks the same JSON.</summary>
internal static class NameAmJson
{
    /// <summary>camelCase names; a null member is left out unless the member says otherwise.</summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public static string Write<T>(T body) => JsonSerializer.Serialize(body, Options);

    /// <summary>The reply as a document; a body that is not JSON is not the API.</summary>
    public static JsonDocument Parse(string body)
    {
        try
        {
            return JsonDocument.Parse(body);
        }
        catch (JsonException)
        {
            throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.NotApi);
        }
    }

    /// <summary>The string member of an object, or null when the element is no object or the member no string.</summary>
    public static string? ReadString(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>The whole-number member of an object, or null.</summary>
    public static int? ReadInt(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.Number
        && value.TryGetInt32(out var number)
            ? number
            : null;

    /// <summary>The boolean member of an object, or null.</summary>
    public static bool? ReadBool(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind is JsonValueKind.True or JsonValueKind.False
            ? value.GetBoolean()
            : null;

    /// <summary>The items of an array member, or none when the member is no array.</summary>
    public static IEnumerable<JsonElement> ReadArray(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray()
            : [];

    /// <summary>The items of a reply that must be an array; anything else is not the API.</summary>
    public static JsonElement.ArrayEnumerator RequireArray(JsonElement root) =>
        root.ValueKind == JsonValueKind.Array
            ? root.EnumerateArray()
            : throw new NameAmUnexpectedReplyException(NameAmUnexpectedKind.NotApi);
}
