/*
 * Defines one pluggable device recogniser. It receives a connection through SetConnection, is
 * driven through OnInstalled, OnStart and OnStop, and exposes the basic input converters it
 * listens to. It reports either Recognised or NotSupported with the device information it found,
 * and also exposes MinAttemptTimeMS and an OnUnknownDataReceived hook that takes an integer.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    public interface IDeviceRecogniser
    {
        #region Events
        event ProtectedEventHandler<IDeviceInfo> Recognised;

        event ProtectedEventHandler<IDeviceInfo> NotSupported;
        #endregion

        /// <summary>
        /// A unique and brief description.
        /// </summary>
        String Description { get; }

        ReadOnlyCollection<IBasicInputConverter> InputConverters { get; }

        IConnection Connection { get; }

        int MinAttemptTimeMS{get;}

        void SetConnection(IConnection connection);

        void OnInstalled();

        void OnStart();

        void OnStop();

        void OnUnknownDataReceived(int value);
    }
}
