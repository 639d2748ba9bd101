/*
 * Stores a map as two parallel lists that Unity can serialize; a key's index in _keys is its
 * value's index in _values. Every lookup scans the key list, so each operation takes time linear
 * in the count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
	[Serializable]
	public class SerializableDictionary<K, V>
	{

		[SerializeField]
		List<K> _keys = new List<K>();
		public List<K> Keys => _keys;

		[SerializeField]
		List<V> _values = new List<V>();
		public List<V> Values => _values;

		public void Add(K key, V value)
		{
			// Adding an existing key is ignored and keeps the old value, and the indexer's setter
			// never adds keys. For example, Add("a", 1) then Add("a", 2) keeps 1, and this["b"] =
			// 3 leaves this["b"] returning default.
			if(_keys.Contains(key))
			{
				return;
			}
			_keys.Add(key);
			_values.Add(value);
		}

		public void Remove(K key)
		{
			if(!_keys.Contains(key))
			{
				return;
			}

			int index = _keys.IndexOf(key);
			_keys.RemoveAt(index);
			_values.RemoveAt(index);
		}

		public void Clear()
		{
			_keys.Clear();
			_values.Clear();
		}

		public V this[K key]
		{
			get
			{
				if(!_keys.Contains(key))
				{
					return default(V);
				}

				int index = _keys.IndexOf(key);
				return _values[index];
			}
			set
			{
				if(!_keys.Contains(key))
				{
					return;
				}

				int index = _keys.IndexOf(key);
				_values[index] = value;
			}
		}

		public bool TryGetValue(K key, out V value)
		{
			if (!_keys.Contains(key))
			{
				value = default(V);
				return false;
			}
			
			int index = _keys.IndexOf(key);
			value = _values[index];
			return true;
		}
	}
}
