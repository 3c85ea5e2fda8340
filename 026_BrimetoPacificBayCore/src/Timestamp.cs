/*
 * Holds a tick count, taken from the local DateTime.Now when none is given; Clone copies that
 * value.
 */
using System;

namespace Brimeto.PacificBay.Core
{
	public class Timestamp : ITimestamp, ICloneable
	{
		public Timestamp()
		{
			Value = DateTime.Now.Ticks;
		}
		
		public Timestamp (long ticks)
		{
			Value = ticks;
		}

		public long Value { get; private set; }

		public object Clone()
		{
			return new Timestamp(this);
		}

		private Timestamp(Timestamp other)
		{
			Value = other.Value;
		}
	}
}
