namespace Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions
{
    /// <summary>
    /// Whether the internet can be reached.
    /// </summary>
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaWiFiNetwork
    }

    /// <summary>
    /// Tells whether the internet can be reached, for the screens that fetch from a caster.
    /// </summary>
    public interface INetworkReachability
    {
        NetworkStatus InternetConnectionStatus();
    }
}
