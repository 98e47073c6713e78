using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.NameAm.Domain;

/// <summary>A domain <em>name</em> in the form <c>{label}.{tld}</c>, kept in its <em>ACE form</em> — the punycode
/// encoding of each label, as accepted by Name.AM and DNS.</summary>
/// <param name="Label">The second-level label, e.g. <c>example</c>.</param>
/// <param name="Tld">The top-level domain, e.g. <c>com</c> or a multi-label <c>co.uk</c>.</param>
public sealed record NameAmDomainName(string Label, string Tld)
{
    /// <summary>The RFC 1035 maximum length of a single DNS label, in octets.</summary>
    public const int MaxLabelLength = 63;

    /// <summary>The RFC 1035 maximum length of a full domain name, in octets (including label separators).</summary>
    public const int MaxNameLength = 253;

    private const char LabelSeparator = '.';

    /// <summary>Gets the full domain name, <c>{label}.{tld}</c>.</summary>
    public string Full => Label + LabelSeparator + Tld;

    /// <summary>Parses a domain string into a domain name, normalizing it to its ACE form; the first label becomes
    /// the <c>Label</c> and the rest the <c>Tld</c>.</summary>
    /// <param name="name">The domain name, Unicode or ACE, optionally with surrounding whitespace.</param>
    /// <returns>The parsed domain name, or <c>null</c> if the input is not a well-formed domain.</returns>
    public static NameAmDomainName? Parse(string? name)
    {
        var normalized = Normalize(name);
        if (normalized is null) return null;

        var labels = normalized.Split(LabelSeparator);
        return labels.Length < 2 ? null : new NameAmDomainName(labels[0], string.Join(LabelSeparator, labels[1..]));
    }

    /// <summary>Normalizes a domain string to its ACE (punycode) form: trims whitespace, lower-cases, and converts
    /// any Unicode label to its <c>xn--</c> encoding.</summary>
    /// <param name="name">The domain name, Unicode or ACE, optionally with surrounding whitespace.</param>
    /// <returns>The normalized ACE form, or <c>null</c> if any label is empty (ASCII or post-conversion), exceeds
    /// <see cref="MaxLabelLength"/>, or the whole name exceeds <see cref="MaxNameLength"/>.</returns>
    public static string? Normalize(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;

        var rawLabels = name.Trim().ToLowerInvariant().Split(LabelSeparator);
        if (rawLabels.Length < 2) return null;

        var asciiLabels = new string[rawLabels.Length];
        for (var i = 0; i < rawLabels.Length; i++)
        {
            var ascii = ToAscii(rawLabels[i]);
            if (ascii is null) return null;
            asciiLabels[i] = ascii;
        }

        var joined = string.Join(LabelSeparator, asciiLabels);
        // The total is measured after every label is encoded, so a short Unicode name can still
        // fail here.
        return joined.Length <= MaxNameLength ? joined : null;
    }

    private static string? ToAscii(string label)
    {
        // Empty labels come from doubled or trailing dots, as in "example.com." or "a..com".
        if (label.Length == 0) return null;

        // STD3 rules reject labels holding anything but letters, digits and hyphens, such as
        // underscores or inner spaces; GetAscii then throws, which is turned into null below.
        var idn = new IdnMapping { UseStd3AsciiRules = true };
        try
        {
            var ascii = idn.GetAscii(label); // STD3 rules; throws on Unicode it cannot encode
            // The 63-octet limit is checked on the encoded form, because punycode makes a Unicode
            // label longer than its input.
            return ascii.Length is > 0 and <= MaxLabelLength ? ascii : null;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
