/*
 * One DNSSEC DS record: key tag, algorithm, digest type and digest.
 */
namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

internal sealed record NameAmDsRecordWire(
    bool Validity,
    int Tag,
    int Algorithm,
    int DigestType,
    string Digest);
