// Small replacement for Vernacular's Catalog (not served by any registry), written from this
// program's calls (003, 004, 005, 006): Catalog.GetString, Catalog.Format, Catalog.Implementation.
namespace Vernacular
{
    /// <summary>
    /// Looks up translated text through the catalog set as <see cref="Implementation"/>. With no
    /// catalog set, or when the catalog has no text for a message, the message itself is returned.
    /// </summary>
    public abstract class Catalog
    {
        /// <summary>
        /// The catalog the static lookups go through; null means untranslated.
        /// </summary>
        public static Catalog Implementation { get; set; }

        public static string GetString(string message)
        {
            return GetString(message, null);
        }

        /// <summary>
        /// The comment only tells translators about the message; it does not change the lookup.
        /// </summary>
        public static string GetString(string message, string comment)
        {
            var implementation = Implementation;
            string text = implementation == null ? null : implementation.Lookup(message, comment);
            return text ?? message;
        }

        /// <summary>
        /// string.Format with the current culture and positional arguments.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// The translated text for a message, or null when there is none.
        /// </summary>
        protected abstract string Lookup(string message, string comment);
    }
}
