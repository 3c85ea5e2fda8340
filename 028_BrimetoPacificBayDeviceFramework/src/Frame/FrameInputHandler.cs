using System;
using System.Collections.Generic;
using System.Threading;

using Brimeto.PacificBay.Core;
using Brimeto.Logging;


namespace Brimeto.PacificBay.Device.Framework.Frame
{
	/// <summary>
	/// Handler whcih processes input data via any installed converters.
	/// </summary>
	public class FrameInputHandler : IDisposable
	{
		#region Events

		/// <summary>
		/// Publishes the count of any unknown data which has been received.
		/// </summary>
		public event ProtectedEventHandler<Int32> UnknownDataReceived;

		#endregion

		#region Properties

		/// <summary>
		/// Flag to indicate if conversion is in process.
		/// </summary>
		public Boolean Started
		{
			// Reads the handle into a local first, so a Dispose running at the same time cannot
			// null it between the check and the WaitOne.
			get
			{
				if (Disposed)
					return false;

				EventWaitHandle startedEvent = _startedEvent;

				if (startedEvent == null)
					return false;

				// A zero timeout only tests whether the manual-reset event is set; it never
				// blocks.
				return (startedEvent.WaitOne(0, false));
			}
		}

		/// <summary>
		/// Check if the instance has been disposed.
		/// </summary>
		public Boolean Disposed { get; set; }

		#endregion

		#region Interface Methods

		/// <summary>
		/// Starts data conversion.
		/// </summary>
		public void Start()
		{
			// Start and Stop only set and clear the manual-reset event, so repeating either call
			// has no further effect.
			if (Disposed)
				return;

			EventWaitHandle startedEvent = _startedEvent;

			if (startedEvent != null)
				startedEvent.Set();
		}

		/// <summary>
		/// Stops data conversion.
		/// </summary>
		public void Stop()
		{
			if (Disposed)
				return;

			EventWaitHandle startedEvent = _startedEvent;

			if (startedEvent != null)
				startedEvent.Reset();
		}

		/// <summary>
		/// Callback method when data is received from the instance's comms port.
		/// </summary>
		/// <param name="data"></param>
		public void OnConnectionDataReceived(Byte data)
		{
			// While stopped, bytes are dropped and are not counted as unknown either.
			if (!Started)
				return;

			Process(data);
			PublishUnrecognisedDataCount();
		}

		/// <summary>
		/// Adds the provided converter to those used to convert incoming data.
		/// </summary>
		/// <param name="converter">
		/// <see cref="IFrameInputConverter"/> to install.
		/// </param>
		public void InstallConverter(IFrameInputConverter converter)
		{
			// The dictionary is not guarded by a lock, so converters can only be added while
			// stopped. A duplicate ConverterKey makes Dictionary.Add throw.
			if (Started)
				throw new InvalidOperationException("Cannot add converters when started.");

			if (_converters == null)
			{
				_converters = new Dictionary<KeyValuePair<int, int>, IFrameInputConverter>()
				{
					{ converter.ConverterKey, converter }
				};
			}
			else
			{
				_converters.Add(converter.ConverterKey, converter);
			}
		}

		/// <summary>
		/// See <see cref="IDisposable"/>.
		/// </summary>
		public void Dispose()
		{
			// The flag is set before the handle is released, so Started and Start return early
			// rather than touching a closed handle.
			Disposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Private Implementation

		// Values.
		private Dictionary<KeyValuePair<Int32, Int32>, IFrameInputConverter> _converters;
		private Int32 _unknownDataCount;
		private EventWaitHandle _startedEvent = new ManualResetEvent(false);

		/// <summary>
		/// Processing of the new data byte.
		/// </summary>
		/// <param name="data"></param>
		/// <remarks>
		/// Data is passed into each converter, but processing stops at the first
		/// state other that <see cref="FrameBuildState.UnknownData"/> is
		/// returned by a converter.
		/// </remarks>
		private void Process(Byte data)
		{
			if (_converters == null)
				return;

			// Every converter sees every byte. The loop never breaks early, so buildState only
			// holds the last converter's result.
			FrameBuildState buildState = FrameBuildState.UnknownData;
			Int32 processedData = 0;

			try
			{
				foreach (KeyValuePair<KeyValuePair<Int32, Int32>, IFrameInputConverter> pair in _converters)
				{
					buildState = pair.Value.Process(data);

					switch (buildState)
					{
						case FrameBuildState.PartialFrame:
							// Any converter taking the byte as part of a frame keeps it out of the
							// unknown count.
							processedData++;
							break;
						case FrameBuildState.CompleteFrame:
							processedData++;
							// Reset is called only after a complete frame, letting the converter
							// prepare for the next one.
							pair.Value.Reset();
							break;
						case FrameBuildState.UnknownData:
						default:
							// Nothing to do here.
							break;
					}
				}
			}
			catch (Exception exc)
			{
				// An exception from one converter stops the loop for this byte and is logged only.
				// If no earlier converter had claimed the byte, it is counted as unknown.
				Log.Instance<FrameInputHandler>(this).Error(exc.Message, exc);
			}

			// A byte is counted as unknown only if no converter returned PartialFrame or
			// CompleteFrame.
			if (processedData == 0)
				++_unknownDataCount;
		}

		/// <summary>
		/// Publishes the unrecognised data count.
		/// </summary>
		private void PublishUnrecognisedDataCount()
		{
			// The count is published after each byte and then cleared, so each event normally
			// carries 1.
			if (_unknownDataCount == 0)
				return;

			if (UnknownDataReceived != null)
				UnknownDataReceived(_unknownDataCount);

			_unknownDataCount = 0;
		}

		/// <summary>
		/// Function which performs the actual disposing.
		/// </summary>
		/// <param name="disposing">
		/// Flag to indicate managed resources are being disposed.
		/// </param>
		private void Dispose(Boolean disposing)
		{
			if (!disposing)
				return;

			// The field is nulled before the handle is closed, so readers that copy it into a
			// local see either the live handle or null.
			EventWaitHandle startedEvent = _startedEvent;
			_startedEvent = null;

			if (startedEvent != null)
			{
				startedEvent.Reset();
				startedEvent.Close();
				startedEvent = null;
			}
		}
		#endregion
	}
}
