/*
 * Adds a string list for affected applications to the shared request data. The list starts empty;
 * outside code can change its contents but not replace it.
 */
using System.Collections.Generic;

namespace Brimeto.GNSSDirectUIInvoker
{
    public class ConfigurationRequestInfo : RequestInfo
    {
        private List<string> affectedApplications;

        public List<string> AffectedApplications
        {
            get { return affectedApplications; }
            private set { affectedApplications = value; }
        }

        public ConfigurationRequestInfo()
        {
            AffectedApplications = new List<string>();
        }
    }
}
