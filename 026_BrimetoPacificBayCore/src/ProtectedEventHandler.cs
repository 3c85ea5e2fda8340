using System;
using Brimeto.Logging;

namespace Brimeto.PacificBay.Core
{
	public delegate void ProtectedEventHandler();
	public delegate void ProtectedEventHandler<T>(T arg);
	public delegate void ProtectedEventHandler<T1, T2>(T1 arg1, T2 arg2);
	public delegate void ProtectedEventHandler<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);

	/// <summary>
	/// Raises an event on each subscriber in turn; a subscriber that throws is logged and the
	/// rest are still called.
	/// </summary>
	public static class ProtectedEventHandlerExtensions
	{
		public static void Publish(this ProtectedEventHandler handler)
		{
			Invoke(handler, h => ((ProtectedEventHandler)h)());
		}

		/// <summary>
		/// Called as <c>handler.Publish(value)</c>, or with the value's type named:
		/// <c>Publish&lt;IStatus, Status&gt;(handler, status)</c>.
		/// </summary>
		public static void Publish<T, TValue>(this ProtectedEventHandler<T> handler, TValue arg) where TValue : T
		{
			Invoke(handler, h => ((ProtectedEventHandler<T>)h)(arg));
		}

		public static void Publish<T1, T2>(this ProtectedEventHandler<T1, T2> handler, T1 arg1, T2 arg2)
		{
			Invoke(handler, h => ((ProtectedEventHandler<T1, T2>)h)(arg1, arg2));
		}

		public static void Publish<T1, T2, T3>(this ProtectedEventHandler<T1, T2, T3> handler, T1 arg1, T2 arg2, T3 arg3)
		{
			Invoke(handler, h => ((ProtectedEventHandler<T1, T2, T3>)h)(arg1, arg2, arg3));
		}

		private static void Invoke(Delegate handler, Action<Delegate> call)
		{
			if (handler == null)
				return;

			foreach (Delegate subscriber in handler.GetInvocationList())
			{
				try
				{
					call(subscriber);
				}
				catch (Exception ex)
				{
					Log.Instance(typeof(ProtectedEventHandlerExtensions)).Error(ex.Message, ex);
				}
			}
		}
	}
}
