using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.PacificBay.Core
{
	/// <summary>
	/// A dictionary that enumerates its entries in the order they were first added.
	/// </summary>
	public class IndexedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();
		private readonly List<TKey> _keys = new List<TKey>();

		public TValue this[TKey key]
		{
			get { return _values[key]; }
			set
			{
				if (!_values.ContainsKey(key))
					_keys.Add(key);
				_values[key] = value;
			}
		}

		public ICollection<TKey> Keys => _keys.AsReadOnly();

		public ICollection<TValue> Values => _keys.Select(k => _values[k]).ToList();

		public int Count => _keys.Count;

		public bool IsReadOnly => false;

		public void Add(TKey key, TValue value)
		{
			_values.Add(key, value);
			_keys.Add(key);
		}

		public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

		public void Clear()
		{
			_values.Clear();
			_keys.Clear();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_values).Contains(item);

		public bool ContainsKey(TKey key) => _values.ContainsKey(key);

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			foreach (var pair in this)
				array[arrayIndex++] = pair;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _keys.Select(k => new KeyValuePair<TKey, TValue>(k, _values[k])).GetEnumerator();
		}

		public bool Remove(TKey key)
		{
			_keys.Remove(key);
			return _values.Remove(key);
		}

		public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

		public bool TryGetValue(TKey key, out TValue value) => _values.TryGetValue(key, out value);

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
