using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

/// <summary>
/// Only Id is mapped, so other plan JSON members are skipped under the serializer's default
/// settings.
/// </summary>
internal sealed record NameAmPlanWire(
    // name.am uses `_id` rather than `id`.
    [property: JsonPropertyName("_id")]
    string Id);
