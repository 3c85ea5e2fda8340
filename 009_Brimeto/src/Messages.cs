using System.Globalization;

/// <summary>
/// Stand-in for the hidden-string lookup: it returns a neutral token made from the id, never the
/// hidden text, so two lookups of one id agree. The token is a letter, the id's digits and a colon,
/// so a text built on it (the listener's published URI, token + end point) still parses as a URI.
/// </summary>
internal static class Messages
{
    internal static string ayb(int id) => Token(id);

    internal static string GetString(int id) => Token(id);

    internal static string TG106 => Token(106);
    internal static string TG124 => Token(124);
    internal static string TG130 => Token(130);
    internal static string TG134 => Token(134);
    internal static string TG147 => Token(147);
    internal static string TG153 => Token(153);
    internal static string TG155 => Token(155);
    internal static string TG193 => Token(193);
    internal static string TG223 => Token(223);
    internal static string TG244 => Token(244);
    internal static string TG261 => Token(261);
    internal static string TG265 => Token(265);

    private static string Token(int id) => "s" + id.ToString(CultureInfo.InvariantCulture) + ":";
}
