using System;
using System.Collections.Generic;

using Brimeto.PacificBay.Core;


namespace Brimeto.PacificBay.Device.Framework.Frame
{
	/// <summary>
	/// Base class for a Frame input converter.
	/// </summary>
	public abstract class FrameInputConverterBase : IFrameInputConverter
	{
		/// <summary>
		/// Event to publish a received frame.
		/// </summary>
		public event ProtectedEventHandler<IFrameReceivedData> FrameDataReceived;

		/// <summary>
		/// Gets the <see cref="KeyValuePair"/> which uniquely identifies
		/// this converter from all others. 
		/// </summary>
		public abstract KeyValuePair<Int32, Int32> ConverterKey { get; }

		/// <summary>
		/// Processes the provided data byte.
		/// </summary>
		/// <param name="data"></param>
		/// <returns>
		/// <see cref="FrameBuildState"/> based on the success of the processing.
		/// </returns>
		public abstract FrameBuildState Process(Byte data);

		/// <summary>
		/// Resets the converter.
		/// </summary>
		/// <remarks>
		/// Called whenever a complete <see cref="IFrameReceivedData"/>
		/// frame is built.
		/// </remarks>
		public abstract void Reset();

		/// <summary>
		/// Perfroms a full reset of the converter.
		/// </summary>
		/// <remarks>Called whenever a comms port is opened.</remarks>
		public abstract void FullReset();

		/// <summary>
		/// Publishes the provided received data.
		/// </summary>
		/// <param name="data"></param>
		protected void Publish(IFrameReceivedData data)
		{
			// Raised through Publish on the event field, so a converter with no subscribers still
			// calls this on every completed frame.
			FrameDataReceived.Publish(data);
		}
	}
}
