using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Brimeto.PacificBay.Core
{
	/// <summary>
	/// An observable collection that takes many items at once and tells its observers once, as a
	/// reset, instead of once per item.
	/// </summary>
	public class ObservableRangeCollection<T> : ObservableCollection<T>
	{
		public void AddRange(IEnumerable<T> items)
		{
			CheckReentrancy();
			foreach (T item in items)
				Items.Add(item);
			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
