/*
 * Describes a device's identity as three identifying strings, a firmware flag and product,
 * reference and core versions, all readable and writable. The interface extends ICloneable, so
 * Clone returns object and callers must cast the result back.
 */
namespace Brimeto.PacificBay.GNSS.System.Core
{
    public interface IDeviceInfo : global::System.ICloneable
    {
        #region DeviceID
        /// <summary>
        /// The Predominant device ID.
        /// </summary>
        string DeviceID { get; set; }
        #endregion

        #region SerialID
        string SerialID { get; set; }
        #endregion

        #region Protocol
        string Protocol { get; set; }
        #endregion

        #region Chipset
        string Chipset { get; set; }
        #endregion

        #region AlphaBetaFirmware
        bool AlphaBetaFirmware { get; set; }
        #endregion
 
        #region ProductVersion
        IVersionInfo ProductVersion{ get; set; }
        #endregion

        #region ReferenceVersion
        IVersionInfo ReferenceVersion { get; set; }
        #endregion

        #region CoreVersion
        IVersionInfo CoreVersion { get; set; }
        #endregion
    }
}
