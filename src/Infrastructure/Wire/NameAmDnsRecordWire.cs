namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

using System.Text.Json.Serialization;

/// <summary>
/// A wire DNS record. The priority is optional, but it is always written, also when it is null.
/// </summary>
internal sealed record NameAmDnsRecordWire(
    string Type,
    string Name,
    string Content,
    int Ttl,
    string Action,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)] int? Priority);
