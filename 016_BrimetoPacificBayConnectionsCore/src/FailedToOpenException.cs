/*
 * An exception for a connection that could not be opened, with the three usual Exception
 * constructors passed to the base.
 */
using System;

namespace Brimeto.PacificBay.Connections.Core
{
	public class FailedToOpenException : Exception
	{
		#region Constructors
		public FailedToOpenException()
			: base()
		{ }

		public FailedToOpenException(string message)
			: base(message)
		{	}

		public FailedToOpenException(string message, Exception inner)
			: base(message, inner)
		{ }
		#endregion Constructors
	}
}
