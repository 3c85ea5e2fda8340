using System;
using Brimeto.PacificBay.GNSS.Corrections;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    public interface IRTCSettingsInternet : IEquatable< IRTCSettingsInternet >
    {
        /// <summary>
        /// Server kind decides whether NTRIPSettings matters.
        /// </summary>
        InternetServerType Server { get; set; }
        
        SourceBaseType SourceBase { get; set; }

        /// <summary>
        /// The Uniform Resource Indicator (URI) for the Internet server.
        /// </summary>
        Uri Uri { get; set; }

        /// <summary>
        /// NTRIP settings.
        /// </summary>
        ISettingsNTRIP NTRIPSettings { get; set; }

        IRTCSettingsInternet Clone();
    }
}
