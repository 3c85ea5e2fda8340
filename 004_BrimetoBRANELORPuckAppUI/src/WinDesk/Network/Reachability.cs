/*
 * Reports network status by trying to open a stream to HostName. A failure or exception gives
 * NotReachable, and a success gives ReachableViaWiFiNetwork.
 */
using System;
using System.Net.NetworkInformation;
using System.Net;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Network
{
  public class Reachability : INetworkReachability
  {
    /// <summary>
    /// Public field, so callers can point the probe at another URL before checking.
    /// </summary>
    public string HostName = "http://www.google.com";

    public NetworkStatus InternetConnectionStatus()
    {
      try
      {
        bool isConnected = this.CheckConnection();
        if (isConnected == false)
          return NetworkStatus.NotReachable;
      }
      catch (Exception)
      {
        return NetworkStatus.NotReachable;
      }

      // The connection medium is never checked, so any success maps to this value.
      return NetworkStatus.ReachableViaWiFiNetwork;
    }

    private bool CheckConnection()
    {
      try
      {
        using (var client = new WebClient())
        {
          // Opening the stream is the whole test; no content is read.
          using (client.OpenRead(this.HostName))
          {
            return true;
          }
        }
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
