/*
 * Login credentials and token for name.am.
 */
namespace Renrelia.Hostpanel.Plugins.NameAm.Infrastructure.Wire;

internal sealed record NameAmLoginWire(
    string Email,
    string Password,
    string Token)
{
    /// <summary>
    /// Prints email and password as ***, and the token as *** unless it is empty.
    /// </summary>
    public override string ToString() =>
        $"NameAmLoginWire {{ Email = ***, Password = ***, Token = {(Token.Length is 0 ? "empty" : "***")} }}";
}
