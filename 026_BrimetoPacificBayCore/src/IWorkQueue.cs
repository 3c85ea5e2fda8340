using System;
using System.Collections.Generic;
using System.Threading;

namespace Brimeto.PacificBay.Core
{
	public interface IWorkQueue
	{
		bool Enabled { get; set; }
		bool IsEmpty { get; }
		int Count { get; }
		bool IsOnWorkQueueThread { get; }

		void Enqueue(Action invoker);
		void Enqueue(Action invoker, EventWaitHandle waitEvent);
		void Enqueue<ParamType>(ProtectedEventHandler<ParamType> invoker, ParamType param);
		void Enqueue<Param1Type, Param2Type>(ProtectedEventHandler<Param1Type, Param2Type> invoker, Param1Type param1, Param2Type param2);
		void Empty();
		void WaitUntilEmpty();
	}

	public sealed partial class WorkQueue
	{
		internal interface IWorkQueueItem<ParamType>
		{
		}

		internal interface IWorkQueueItem<Param1Type, Param2Type>
		{
		}
	}
}
