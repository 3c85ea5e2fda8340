// Small replacement for Vernacular's ResourceCatalog (not served by any registry), written from
// this program's calls (003 App.GetMainResourceCatalog, 004 App.VernacularImplementation):
// a catalog whose texts come from a resource lookup, set as GetResourceById = manager.GetString.
using System;
using System.Resources;

namespace Vernacular
{
    /// <summary>
    /// Looks a message up by using the message as the resource id.
    /// </summary>
    public class ResourceCatalog : Catalog
    {
        public Func<string, string> GetResourceById { get; set; }

        /// <summary>
        /// A missing resource set counts as no translation, so the message is shown as written.
        /// </summary>
        protected override string Lookup(string message, string comment)
        {
            var getResourceById = GetResourceById;
            if (getResourceById == null || message == null)
                return null;

            try
            {
                return getResourceById(message);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
