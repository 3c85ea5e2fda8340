using System;
using System.Collections.Generic;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Device.Framework.Frame
{
    /// <summary>
    /// This is the FrameInput Converter
    /// </summary>
    public interface IFrameInputConverter
    {

        /// <summary>
        /// Event fired when frame data is received
        /// </summary>
        event ProtectedEventHandler<IFrameReceivedData> FrameDataReceived;

        /// <summary>
        /// The key to be paired up with
        /// </summary>
        KeyValuePair<int, int> ConverterKey { get; }

        /// <summary>
        /// To process data
        /// </summary>
        FrameBuildState Process(byte data);

        /// <summary>
        /// To reset
        /// </summary>
        void Reset();

        /// <summary>
        /// To reset
        /// </summary>
        void FullReset();
    }
}
