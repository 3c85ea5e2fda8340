using System;
using System.Collections.Generic;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;


namespace Brimeto.PacificBay.Device.Framework.Basic
{
	/// <summary>
	/// Base class for an converter of some binary format.
	/// </summary>
	/// <typeparam name="FrameType">
	/// Specific <see cref="IFrameReceivedData"/> type used to build a frame.
	/// </typeparam>
	/// <typeparam name="DataType">
	/// Type of <see cref="IBasicData"/> to produce from a built frame.
	/// </typeparam>
	public class BasicInputConverter<FrameType, DataType> : FrameInputConverterBase, IBasicInputConverter
		where FrameType : IFrameReceivedData, new()
		where DataType : IBasicReceivedData<FrameType>
	{
		#region Events

		/// <summary>
		/// See <see cref="IBasicConverter"/>.
		/// </summary>
		public event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived;

		#endregion

		#region Properties

		/// <summary>
		/// See <see cref="FrameInputConverterBase"/>.
		/// </summary>
		public override KeyValuePair<Int32, Int32> ConverterKey
		{
			get
			{
				// The key comes from the hash codes of the two generic types, so one handler can
				// install only one converter for each FrameType and DataType pair.
				return (
					new KeyValuePair<Int32, Int32>(typeof(FrameType).GetHashCode(),
						typeof(DataType).GetHashCode())
					);
			}
		}

		/// <summary>
		/// <see cref="IBasicReceivedDataFactory"/>.
		/// </summary>
		protected IBasicReceivedDataFactory<FrameType, DataType> BasicFactory { get; private set; }

		/// <summary>
		/// The frame currently being built.
		/// </summary>
		protected FrameType PendingFrame { get; private set; }

		#endregion

		#region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="basicFactory">
		/// The object to receive built frames of the specific type.
		/// </param>
		public BasicInputConverter(IBasicReceivedDataFactory<FrameType, DataType> basicFactory)
		{
			BasicFactory = basicFactory;
			// The constructor subscribes at once, so a null factory throws here even though
			// Process checks BasicFactory for null later.
			BasicFactory.DataReceived += OnDataReceived;

			PendingFrame = new FrameType();
		}

		#endregion

		#region Interface Operations

		/// <summary>
		/// See <see cref="FrameInputConverterBase"/>.
		/// </summary>
		/// <param name="data"></param>
		/// <returns>
		/// See <see cref="FrameInputConverterBase"/>.
		/// </returns>
		/// <remarks>
		/// Processes incoming data checking to see if a packet of the specific
		/// type has been received.
		/// </remarks>
		public override FrameBuildState Process(Byte data)
		{
			// We can't do anything if PendingFrame has somehow not been created.
			if (PendingFrame == null)
				return FrameBuildState.None;

			FrameBuildState buildState = FrameBuildState.UnknownData;
			// Every byte is passed to the pending frame. Only ValidData moves the state beyond
			// UnknownData.
			FrameReceivedState receivedState = PendingFrame.Build(data);

			switch (receivedState)
			{
				// ValidData on an incomplete frame is reported as PartialFrame, so the handler
				// does not count the byte as unknown.
				case FrameReceivedState.ValidData:
					buildState = FrameBuildState.PartialFrame;

					// Handle packet completion.
					if (PendingFrame.IsComplete)
					{
						// A frame is raised as raw data first and then handed to the factory. A
						// new FrameType is created afterwards, so listeners keep a frame instance
						// that is never reused.
						buildState = FrameBuildState.CompleteFrame;

						// Notify the world of the frame, and the specific type.
						Publish(PendingFrame);

						// Send the frame to the factory for parsing.
						if (BasicFactory != null)
							BasicFactory.OnDataReceived(PendingFrame);

						// We need a new instance for future frames.
						PendingFrame = new FrameType();
					}

					break;
				case FrameReceivedState.None:
					// For completeness.
					break;
				// Bytes the frame rejects are reported as UnknownData, and the pending frame is
				// kept. Recovery is left to its Build.
				case FrameReceivedState.InvalidData:
				case FrameReceivedState.InvalidID:
				case FrameReceivedState.InvalidLength:
				case FrameReceivedState.InvalidChecksum:
				case FrameReceivedState.ChecksumMismatch:
				case FrameReceivedState.MissingTerminator:
				default:
					// Nothing to do here.
					break;
			}

			return buildState;
		}

		/// <summary>
		/// See <see cref="FrameInputConverterBase"/>.
		/// </summary>
		/// <remarks>
		/// Perform no specialised actions in this hook. Some of the others may want to
		/// set a frame, or parts of a frame to re-start things (will actuall be the outer
		/// Process operation).
		/// </remarks>
		public override void Reset()
		{
		}

		/// <summary>
		/// See <see cref="FrameInputConverterBase"/>.
		/// </summary>
		/// <remarks>
		/// Perform no specialised actions in this hook. Some of the others may want to
		/// set a frame, or parts of a frame to re-start things (will actuall be the outer
		/// Process operation).
		/// </remarks>
		public override void FullReset()
		{
		}

		#endregion

		#region Private Operations

		/// <summary>
		/// Handler for data produced by the factory; publishes it if valid.
		/// </summary>
		/// <param name="data"></param>
		protected virtual void OnDataReceived(DataType data)
		{
			// Only factory output that is non-null and valid is passed on.
			if (data != null && data.IsValid)
				BasicDataReceived.Publish(data);
		}

		#endregion
	}
}
