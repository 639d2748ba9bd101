/*
 * Keeps one pool of reusable effect objects per effect type in a static registry shared across the
 * app. EffectPool<T>.Create registers a pool filled with pre-built instances. Request pops one or
 * creates a new one and binds it to an effects view and element; Return deactivates it, parks it
 * under the pool anchor and lets it tear itself down. DisposeAll destroys every pooled instance
 * and empties the registry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
	// ============================
	public abstract class EffectFactoryPool {
		// ============================
		// static members
		// ============================
		public static Dictionary<Type, EffectFactoryPool> PoolsByType =
			new Dictionary<Type, EffectFactoryPool>();

		// ============================
		// methods
		// ============================
		public abstract BaseEffect Request(EffectsView fxv, ActionElement element);
		public abstract void Return(BaseEffect item);
		public abstract void Dispose();

		// ============================
		/// <summary>
		/// Disposes all of the pools. This should only be done when
		/// the app is closing.
		/// </summary>
		public static void DisposeAll() {
			foreach (var pool in PoolsByType.Values) {
				pool.Dispose();
			}
			PoolsByType.Clear();
		}
	}

	// ============================
	/// <summary>
	/// Factory used to create effect game objects
	/// </summary>
	public class EffectPool<T> : EffectFactoryPool where T : BaseEffect {
		// ============================
		// constructor
		// ============================
		public EffectPool(string itemName, GameObject anchor, int precacheCount) {
			_pool = new Stack<T>();
			_poolAnchor = anchor;
			_itemName = itemName;

			for (int idx = 0; idx < precacheCount; idx++) {
				_pool.Push(ObjectUtil.CreateObjectWithComponent<T>(_itemName,
					_poolAnchor.transform));
			}
		}

		// ============================
		// methods
		// ============================
		/// <summary>
		/// Factory method to create a pool
		/// </summary>
		public static void Create(GameObject anchor, int precacheCount = 10) {
			// A second Create for the same type is ignored, including its anchor and
			// precacheCount.
			if (!PoolsByType.ContainsKey(typeof(T))) {
				// Objects are named with the full type name, for example
				// Mitosis.MatchThreeGame.BeamEffect.
				var pool = new EffectPool<T>(typeof(T).ToString(), anchor,
					precacheCount);
				PoolsByType.Add(typeof(T), pool);
			}
		}

		// ============================
		// EffectFactoryPool implementation
		// ============================
		public override void Dispose() {
			// destroy pool
			while (_pool.Count > 0) {
				// Only instances currently in the stack are destroyed; effects still checked out
				// are not tracked.
				UnityEngine.Object.DestroyObject(_pool.Pop());
			}
			_pool.Clear();
		}

		// ============================
		public override BaseEffect Request(EffectsView fxv, ActionElement element) {
			T result = null;
			if (_pool.Count > 0) {
				// With precacheCount 10, the first ten requests reuse cached objects and the
				// eleventh creates one; once all come back, the stack holds eleven.
				result = _pool.Pop();
			} else {
				result = ObjectUtil.CreateObjectWithComponent<T>(
					_itemName, _poolAnchor.transform);
			}
			result.FactoryInitialize(fxv, element);
			return result;
		}

		// ============================
		public override void Return(BaseEffect item) {
			item.gameObject.SetActive(false);
			item.transform.SetParent(_poolAnchor.transform);
			_pool.Push(item as T);
			// FactoryReturn runs after the item is deactivated, reparented and pushed.
			item.FactoryReturn();
		}

		#region private members
		private Stack<T> _pool;
		private GameObject _poolAnchor;
		private string _itemName;
		#endregion // private members

	}

} // end namespace
