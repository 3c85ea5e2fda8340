/*
 * Builds a frame from a send-data object and queues its bytes on a transaction, optionally with a
 * delay. Both overloads ignore a null transaction, throw on null data, and queue nothing for a
 * null or invalid frame.
 */
using System;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;

namespace Brimeto.PacificBay.GNSS.System
{
	/// <summary>
	/// Extensions for <see cref="Transaction"/>s based around Basic sending data.
	/// </summary>
	public static class BasicSendDataTransactionExtensions
	{
		public static void Enqueue(this Transaction transaction, IBasicSendData data)
		{
			// A null transaction is skipped silently, unlike null data, which throws.
			if (transaction == null)
				return;

			if (data == null)
				throw new ArgumentNullException();

			IFrameSendData frame = data.ConstructFrame();

			if (frame == null || !frame.IsValid)
				return;

			transaction.Enqueue(frame.Store);
		}
		public static void Enqueue(this Transaction transaction, IBasicSendData data, Int32 delayMS)
		{
			if (transaction == null)
				return;

			if (data == null)
				throw new ArgumentNullException();

			IFrameSendData frame = data.ConstructFrame();

			if (frame == null || !frame.IsValid)
				return;

			// The delay is only passed on to the transaction's own Enqueue.
			transaction.Enqueue(frame.Store, delayMS);
		}
	}
}
