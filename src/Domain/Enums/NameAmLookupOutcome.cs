namespace Renrelia.Hostpanel.Plugins.NameAm.Domain.Enums;

/// <summary>Whether Name.am knew what was looked up.</summary>
public enum NameAmLookupOutcome
{
    Found,
    NotFound,
}
