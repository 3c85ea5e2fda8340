using System.Globalization;

/// <summary>
/// Stand-in for the hidden-string lookup: it returns a neutral token made from the id (its
/// digits), never the hidden text, so two lookups of one id agree.
/// </summary>
internal static class ResourceText
{
    internal static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
