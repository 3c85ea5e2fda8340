/*
 * Reports internet reachability by opening a blocking HTTP read of HostName with WebClient; any
 * exception during the check yields NotReachable.
 */
using System.Net;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Network
{
    public class Reachability : INetworkReachability
    {
        /// <summary>
        /// Public field; changing it changes the URL that the next check opens.
        /// </summary>
        public string HostName = "http://www.google.com";

        public NetworkStatus InternetConnectionStatus()
        {
            try
            {
                if (!IsInternetConnected())
                {
                    return NetworkStatus.NotReachable;
                }
            }
            catch (System.Exception)
            {
                return NetworkStatus.NotReachable;
            }

            return NetworkStatus.Reachable;
        }

        bool IsInternetConnected()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Opening the stream is enough: nothing is read, and both the stream and the
                    // client are disposed before true returns.
                    using (client.OpenRead(HostName))
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
