/*
 * Holds the identity of a connected device as plain settable values: three identifying strings, a
 * firmware flag and three version records. Copies are made through Clone, which calls the
 * protected copy constructor. Derived types can call either copy constructor to fill the inherited
 * fields before setting their own.
 */
using System;

namespace Brimeto.PacificBay.GNSS.System.Core
{
    public class DeviceInfo : IDeviceInfo
    {
        #region Constructors
        #region DeviceInfo()
        public DeviceInfo()
        {
        }
        #endregion

        #region Clone()
        /// <summary>
        /// Because this is typed DeviceInfo, overload resolution picks the DeviceInfo copy
        /// constructor rather than the IDeviceInfo one. The copy is shallow: the three version
        /// properties point at the same objects as the source's, so changing a version through the
        /// copy also changes it on the original.
        /// </summary>
        public virtual object Clone()
        {
            return new DeviceInfo( this );
        }
        #endregion

        #region DeviceInfo(IDeviceInfo other)
        /// <summary>
        /// Lets a derived type build itself from any IDeviceInfo implementation by copying all
        /// eight interface properties. A null source throws before any property is set.
        /// </summary>
        protected DeviceInfo(IDeviceInfo other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("IDeviceInfo parameter is null");
            }
            this.DeviceID = other.DeviceID;
            this.SerialID = other.SerialID;
            this.Protocol = other.Protocol;
            this.Chipset = other.Chipset;
            this.AlphaBetaFirmware = other.AlphaBetaFirmware;
            this.ProductVersion = other.ProductVersion;
            this.ReferenceVersion = other.ReferenceVersion;
            this.CoreVersion = other.CoreVersion;
        }
        #endregion
        #region DeviceInfo(DeviceInfo other)
        protected DeviceInfo(DeviceInfo other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("DeviceInfo parameter is null");
            }
            this.DeviceID = other.DeviceID;
            this.SerialID = other.SerialID;
            this.Protocol = other.Protocol;
            this.Chipset = other.Chipset;
            this.AlphaBetaFirmware = other.AlphaBetaFirmware;
            this.ProductVersion = other.ProductVersion;
            this.ReferenceVersion = other.ReferenceVersion;
            this.CoreVersion = other.CoreVersion;
        }
        #endregion
        #endregion  

        #region Interface
        #region IDeviceInfo
        #region DeviceID
        /// <summary>
        /// The Predominant device ID
        /// </summary>
        public string DeviceID { get; set; }
        #endregion

        #region SerialID
        public string SerialID { get; set; }
        #endregion

        #region Protocol
        public string Protocol { get; set; }
        #endregion

        #region Chipset
        public string Chipset { get; set; }
        #endregion

        #region AlphaBetaFirmware
        public bool AlphaBetaFirmware { get; set; }
        #endregion

        #region ProductVersion
        public IVersionInfo ProductVersion{ get; set; }
        #endregion

        #region ReferenceVersion
        public IVersionInfo ReferenceVersion{ get; set; }
        #endregion

        #region CoreVersion
        public IVersionInfo CoreVersion{ get; set; }
        #endregion
        #endregion
        #endregion
    }
}
