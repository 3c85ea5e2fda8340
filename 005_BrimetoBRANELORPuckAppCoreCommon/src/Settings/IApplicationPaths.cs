using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Devices;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// Application paths
    /// </summary>
    public interface IApplicationPaths
    {
        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Property_Summary.tnd" />
        string ApplicationDataPath { get; set; }

        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Property_Summary.tnd" />
        string LogPath { get; }

        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Property_Summary.tnd" />
        string UserSettingsPath { get; set; }

        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Property_Summary.tnd" />
        string LogFilePath { get; set; }

        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Property_Summary.tnd" />
        string LegacySettingsFilePath { get; set; }

        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Property_Summary.tnd" />
        string AppSettingsFilePath { get; set; }

        /// <inheritdoc AssemblyId="Brimeto.PacificBay.Core.Droid" path="Brimeto.PacificBay.Core.Droid_Property_Summary.tnd" />
        string DefaultUserSettingsFilePath { get; set; }
    }
}
