/*
 * Reuses instances through a stack: Request pops the most recently returned item or makes a new
 * one, and Return pushes an item without resetting it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
	public class SimpleObjectPool<T>
		where T : class, new() // forced to be reference type
	{
		private Stack<T> _pool;

		public SimpleObjectPool(int initialCapacity = 0)
		{
			_pool = new Stack<T>(initialCapacity);
		}

		public T Request()
		{
			if(_pool.Count > 0)
			{
				return _pool.Pop();
			}

			return new T();
		}

		public void Return(T item)
		{
			_pool.Push(item);
		}
	}
}
