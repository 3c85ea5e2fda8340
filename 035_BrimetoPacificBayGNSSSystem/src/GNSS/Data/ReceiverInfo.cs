using System;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.System.Core;


namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// Receiver device information
    /// </summary>
    public sealed class ReceiverInfo : DeviceInfo, IReceiverInfo
    {
        #region Constants

        /// <summary>
        /// The value 255 marks an ID that has not been set. Constructors that have no receiver ID
        /// available use it.
        /// </summary>
        private const ushort UnknownReceiverID = 255;

        #endregion


        #region Public Members

        /// <summary>
        /// Reports the receiver's identification as set by the manufacturer
        /// </summary>
        /// <remarks>
        /// The ID is used by Brimeto to identify the receiver model before a specifc hardware platform is used.
        /// </remarks>
        public ushort ReceiverID
        {
            get;
            set;
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Creates a ReceiverInfo with an unknown receiver ID
        /// </summary>
        public ReceiverInfo()
        {
            ReceiverID = UnknownReceiverID;
        }


        /// <summary>
        /// Creates a DeviceInfo based on a generic IReceiverInfo information
        /// </summary>
        /// <param name="deviceInfo">General device information</param>
        /// <remarks>
        /// This constructor exists so that sublcasses of DeviceInfo that don't include ID can be constructed - they just pass
        /// in their generic IDeviceInfo object.
        /// </remarks>
        public ReceiverInfo(IDeviceInfo deviceInfo)
            : base(deviceInfo)
        {
            // A generic IDeviceInfo has no receiver ID, so the unknown marker is used.
            ReceiverID = UnknownReceiverID;
        }


        /// <summary>
        /// Creates a DeviceInfo based on an existing receiver device
        /// </summary>
        /// <param name="receiverInfo">Receiver specific device information</param>
        public ReceiverInfo(IReceiverInfo receiverInfo)
            : base(receiverInfo)
        {
            // The base constructor runs first, so a null receiverInfo reaches this line only if
            // the base accepts null, and then fails here with a NullReferenceException.
            ReceiverID = receiverInfo.ReceiverID;
        }

        #endregion


        #region signup for ICloneable implementation


        /// <summary>
        /// Override of base that creates a new DeviceInfo and copies all members
        /// </summary>
        public override object Clone()
        {
            return new ReceiverInfo(this);
        }


        /// <summary>
        /// Copy constructor used as the cloning implementation
        /// </summary>
        /// <param name="other">Object to clone - must not be null</param>
        private ReceiverInfo(ReceiverInfo other)
            : base(other)
        {
            // The base constructor has already run with other, so this check comes after the base
            // has used it.
            if (other == null)
            {
                throw new ArgumentNullException("ReceiverInfo parameter is null");
            }

            ReceiverID = other.ReceiverID;
        }
        #endregion
    }
}
