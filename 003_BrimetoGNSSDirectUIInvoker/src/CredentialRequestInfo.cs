/*
 * Holds one settable identity string given at construction. Unlike the other request types, it
 * does not derive from RequestInfo.
 */
namespace Brimeto.GNSSDirectUIInvoker
{
    class CredentialRequestInfo
    {
        private string identity;

        public string Identity
        {
            get { return identity; }
            set { identity = value; }
        }

        public CredentialRequestInfo(string identity)
        {
            this.identity = identity;
        }
    }
}
