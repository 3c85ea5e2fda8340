namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// An option key to install on the receiver.
    /// </summary>
    public class InstallOption : GNSSSendDataBase, IInstallOption
    {
        public string OptionKey { get; private set; }

        public InstallOption(string optionKey)
        {
            OptionKey = optionKey;
        }
    }
}
