/*
 * An Exception that also acts as an IList of exceptions, keeping them in a list that stays null
 * until the first Add or a list passed to the constructor. Members that read the list treat a null
 * list as empty. Add creates the list on demand, while Insert, RemoveAt, Remove and the indexer
 * setter throw NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.PacificBay.Core
{
	[Serializable]
	public sealed class ReadOnlyExceptionCollection : Exception, System.Collections.Generic.IList<Exception>
	{
		private List<Exception> _exceptions;

		public ReadOnlyExceptionCollection()
		{
		}

		/// <summary>
		/// Keeps the caller's list object itself, so later changes made through that list show up
		/// in this collection.
		/// </summary>
		public ReadOnlyExceptionCollection(List<Exception> exceptions)
		{
			_exceptions = exceptions;
		}

		public int IndexOf(Exception item)
		{
			if(_exceptions == null)
				return -1;

			return _exceptions.IndexOf(item);
		}

		public void Insert(int index, Exception item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public Exception this[ int index ]
		{
			get	
			{
				// With no list every index is out of range, so this throws the same exception type
				// a list throws for a bad index.
				if(_exceptions == null)
					throw new ArgumentOutOfRangeException();

				return _exceptions[index];
			}

			set	
			{
				throw new NotSupportedException();
			}
		}

		public void Add(Exception item)
		{
			if(_exceptions == null)
				_exceptions = new List<Exception>();

			_exceptions.Add(item);
		}

		public void Clear()
		{
			if(_exceptions != null)
				_exceptions.Clear();
		}

		public bool Contains(Exception item)
		{
			if(_exceptions == null)
				return false;

			return _exceptions.Contains(item);
		}

		public void CopyTo(Exception[] array, int arrayIndex)
		{
			if(_exceptions == null)
				return;

			_exceptions.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get	
			{
				if(_exceptions == null)
					return 0;

				return _exceptions.Count;
			}
		}

		public bool IsReadOnly
		{
			get { return true;}
		}

		public bool Remove(Exception item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Both enumerators walk the same list in insertion order.
		/// </summary>
		public IEnumerator<Exception> GetEnumerator()
		{
			// Returns an empty enumerator with no list, so foreach over an empty collection
			// yields nothing.
			if(_exceptions == null)
				return ((IEnumerable<Exception>)new Exception[0]).GetEnumerator();

			return _exceptions.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// With no list, falls back to the generic empty enumerator above.
			if(_exceptions == null)
				return GetEnumerator();

			return _exceptions.GetEnumerator();
		}
	}
}
