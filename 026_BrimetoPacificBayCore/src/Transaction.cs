/*
 * Collects byte arrays, each with a delay in milliseconds, in enqueue order under an integer ID
 * that defaults to Invalid (-1).
 */
using System;
using System.Collections.Generic;

namespace Brimeto.PacificBay.Core
{
	public class Transaction
	{
		public enum TransactionID
		{
			Invalid = -1,
		}

		private Queue<Pair<byte[], int>> _dataQueue;

		public int ID { get; set; }

		/// <summary>
		/// Null until the first Enqueue, so callers must check it before enumerating.
		/// </summary>
		public IEnumerable<Pair<byte[], int>> Enumerator {get { return _dataQueue; }}

		public Transaction ()
		{
			ID = (int)TransactionID.Invalid;
		}
	
		public Transaction (int id)
		{
			ID = id;
		}

		public void Enqueue(byte[] data)
		{
			// An empty array is refused as well, with ArgumentNullException.
			if (data == null || data.Length == 0)
				throw new ArgumentNullException();

			Enqueue(data, 0);
		}

		public void Enqueue(byte[] data, int delayMS)
		{
			if (data == null || data.Length == 0)
				throw new ArgumentNullException();
			
			if(_dataQueue == null)
				_dataQueue = new Queue<Pair<byte[], int>>();

			_dataQueue.Enqueue(new Pair<byte[], int>(data, delayMS));
		}
	}
}
