namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>What the form of an order offers beyond what Name.am states, told apart from an empty form.</summary>
public static class NameAmUnsupportedInput
{
    /// <summary>
    ///     Tells whether an order asks for extended attributes, the only thing the SDK carries beyond the facts
    ///     Name.am states. A click of a checkbox that offers nothing is no request, so an empty set is no ask.
    /// </summary>
    /// <param name="extendedAttributes">The extended attributes of the order.</param>
    /// <returns><c>true</c> when the order asks for one Name.am has nothing for; otherwise <c>false</c>.</returns>
    public static bool AsksForExtendedAttributes(IReadOnlyDictionary<string, string> extendedAttributes) =>
        extendedAttributes.Count > 0;
}
