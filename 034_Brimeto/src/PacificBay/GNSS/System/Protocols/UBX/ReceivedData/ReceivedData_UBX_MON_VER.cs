using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_MON_VER :
        UBXReceivedDataBase
    {
        #region Properties

        /// <summary>The data from the frame</summary>
        public MonitorVersionData Data { get; private set; }

        #endregion

        #region Constructors

        public ReceivedData_UBX_MON_VER(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.MON_VER)
        {
            try
            {
                // Check if the payload length is less than Software VERSION length. 
                // If it less than Software VERSION length, no need to parsing the data as there won't any valid SwVersion.
                if (frame.PayloadLength < 30)
                {
                    // Leaving here, or at either return below, keeps Data null and the object
                    // unmarked, so partial version data is never published.
                    return;
                }

                // Software version
                string swVersion = frame.GetStringValue(30);

                // Check if the payload length is less than Hardware VERSION length. 
                // If it less that Hardware VERSION length, no need to parsing the Hardware version.
                if (frame.PayloadLength < (30 + 10))
                {
                    return;
                }

                // Hardware version
                string hwVersion = frame.GetStringValue(10);

                // Check if the payload length is less than ROM VERSION length. 
                // If it less that ROM VERSION length, no need to parsing the ROM version.
                if (frame.PayloadLength < (30 +
                    10 +
                    30))
                {
                    return;
                }

                // ROM version
                string romVersion = frame.GetStringValue(30);

                // Check if frame has extension string.
                // If it have extension strings, the payload length should be SwVersionLength + 
                // HwVersionLength + RomVersionLength followed by multiplication of the extended string.
                // Extended string is depend on the product.
                int extensionStringsCount = 0;
                if (frame.PayloadLength > (30 +
                    10 +
                    30))
                {
                    // Integer division drops a trailing partial block; for example a 165-byte
                    // payload gives (165 - 70) / 30 = 3 extensions, and the last 5 bytes are left
                    // unread.
                    extensionStringsCount = (frame.PayloadLength - (30 +
                    10 +
                    30)) / 30;
                }

                // Create a list to get the all extension strings
                List<string> extensions = new List<string>(extensionStringsCount);
                string tmpMessageExtensions = string.Empty;

                // The post-decrement runs the body exactly extensionStringsCount times and does
                // nothing when the count is 0.
                while ((extensionStringsCount--) > 0)
                {
                    tmpMessageExtensions = frame.GetStringValue(30);
                    extensions.Add(tmpMessageExtensions);
                }

                // Create a data object to return information back
                MonitorVersionData dataForUBXProtocol =
                    new MonitorVersionData(swVersion, hwVersion, romVersion, new ReadOnlyCollection<string>(extensions));

                Data = dataForUBXProtocol;

                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_MON_VER>(this).Error(ex.Message, ex);
            }
        }

        #endregion

        #region Data Members

        public class MonitorVersionData
        {
            #region Properties

            public string SoftwareVersion { get; private set; }
            public string HardwareVersion { get; private set; }
            public string ROMVersion { get; private set; }
            public ReadOnlyCollection<string> Extensions { get; private set; }

            #endregion

            #region Constructors

            public MonitorVersionData(
                string softwareVersion,
                string hardwareVersion,
                string romVersion,
                ReadOnlyCollection<string> extensions)
            {
                SoftwareVersion = softwareVersion;
                HardwareVersion = hardwareVersion;
                ROMVersion = romVersion;
                Extensions = extensions;
            }

            #endregion
        }

        #endregion
    }
}
