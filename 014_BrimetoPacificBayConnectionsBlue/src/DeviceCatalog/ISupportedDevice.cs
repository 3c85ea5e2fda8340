/*
 * A named device with an identifier and a connection URI that can open its own connection and
 * compare itself for equality.
 */
using System;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog
{
    public interface ISupportedDevice : IEquatable<ISupportedDevice>
    {
        string Name { get; }

        string Identifier { get; }

        Uri ConnectionUri { get; }

        IConnection Create();
    }
}
