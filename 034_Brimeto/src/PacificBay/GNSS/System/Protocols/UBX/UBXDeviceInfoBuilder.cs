/*
 * Derives the device ID, chipset name and product version from a UBX MON-VER message and returns
 * them as a DeviceInfo with protocol "UBX". With more than two extension strings, the ID comes
 * from the third extension and the version from the software-version string. Otherwise the
 * version's major number decides between two fixed IDs.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    /// <summary>
    /// A utility class for building 'IDeviceInfo' objects.
    /// </summary>
    internal static class UBXDeviceInfoBuilder
    {
        #region Methods

        /// <summary>
        /// A utility method for building 'IDeviceInfo' from a list of received messages.
        /// </summary>
        /// <param name="dataMONVER">
        /// The MON-VER message from the UBX protocol, which contains IDeviceInfo.
        /// </param>
        public static IDeviceInfo Build(ReceivedData_UBX_MON_VER dataMONVER)
        {
            string deviceID       = string.Empty;
            string protocol       = "UBX";
            string chipset        = "u-blox";
            VersionInfo softwareVersion = new VersionInfo(0.0);

            // This space-split is used only in the else branch. The extension branch re-splits
            // both strings.
            var softwareVersionSubStrings = dataMONVER.Data.SoftwareVersion.Split(' ');
            if (dataMONVER.Data.Extensions != null && dataMONVER.Data.Extensions.Count > 2)
            {
                // Worked example: an extension "MOD=neo-m8n-0" splits into ["MOD", "neo-m8n-0"].
                // The hyphen split gives "neo", "m8n" and "0", and the result is "NEO-M8N". The
                // code needs at least two tokens at each split, or the indexing throws.
                softwareVersionSubStrings = dataMONVER.Data.Extensions[2].Split(new[] { ' ', '=', '\0' });
                deviceID = softwareVersionSubStrings[1];
                softwareVersionSubStrings = deviceID.Split('-');
                deviceID = softwareVersionSubStrings[0] + "-" + softwareVersionSubStrings[1];
                deviceID = deviceID.ToUpper();
                softwareVersionSubStrings = dataMONVER.Data.SoftwareVersion.Split(new[] { ' ', '\0' });
                // When the version string starts with "EXT CORE" (case-insensitive), the third
                // token is used; for example, "EXT CORE 3.01 (x)" gives "3.01". Otherwise the
                // first token is used. This also needs at least two tokens.
                if (String.Compare(softwareVersionSubStrings[0].ToLowerInvariant(), "ext") == 0 &&
                    String.Compare(softwareVersionSubStrings[1].ToLowerInvariant(), "core") == 0)
                {
                    softwareVersion = new VersionInfo(softwareVersionSubStrings[2]);
                }
                else
                {
                    softwareVersion = new VersionInfo(softwareVersionSubStrings[0]);
                }
            }
            else
            {
                softwareVersion = new VersionInfo(softwareVersionSubStrings[0]);

                // Any major version other than 6 or 7 leaves deviceID empty, so the chipset stays
                // "u-blox".
                if (softwareVersion.Major == 7)
                {
                    deviceID = "NEO-7T";
                }
                else if (softwareVersion.Major == 6)
                {
                    deviceID = "NEO-6P";
                }
            }

            // The checks run in the order 6, 7, 8, and the first digit found wins. For example,
            // "NEO-M8N" contains only 8 and gets "u-blox 8".
            if (deviceID.IndexOf("6") != -1)
            {
                chipset = "u-blox 6";
            }
            else if (deviceID.IndexOf("7") != -1)
            {
                chipset = "u-blox 7";
            }
            else if (deviceID.IndexOf("8") != -1)
            {
                chipset = "u-blox 8";
            }

            return ( new DeviceInfo
            {
                DeviceID             = deviceID,                    
                Protocol             = protocol,
                Chipset              = chipset,
                AlphaBetaFirmware    = false,                       // There is no alpha/beta
                ProductVersion       = softwareVersion,
                CoreVersion          = null,                    // Not supported by UBX
                ReferenceVersion     = null,                    // Not supported by UBX
                SerialID             = String.Empty             // Not supported by UBX
            });
        }
        #endregion
    } // End of class UBXDeviceInfoBuilder
} // End of namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
