namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Installs the option key on the receiver. Only clients with the restricted API are asked
    /// about it (see PermissionsSession and GnssEngineServer.SendOperationRequest).
    /// </summary>
    internal class InstallOptionOperation : ReceiverOperationInfo
    {
        public string OptionKey { get; private set; }

        public InstallOptionOperation(string optionKey)
            : base(ReceiverOperationType.InstallOption, true)
        {
            OptionKey = optionKey;
        }
    }
}
