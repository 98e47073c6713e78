/*
 * One name server hostname, as listed in a domain update's NameServers.
 */
namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

internal sealed record NameAmNameServerWire(string Hostname);
