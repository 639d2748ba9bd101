/*
 * Loads an asset from Resources once in the constructor and hands out instantiated copies.
 * Create<TComponent> treats the copy as a GameObject and returns one of its components. If the
 * loaded asset is not a T, Prefab is null.
 */
using System;
using UnityEngine;

namespace Quavinix
{
	public class PrefabObject<T>
		where T : UnityEngine.Object
	{
		public string Path;
		public T Prefab;

		public PrefabObject(string path)
		{
			Path = path;
			UnityEngine.Object obj = Resources.Load(path);
			Prefab = obj as T;
		}

		~PrefabObject()
		{
			Prefab = null;
		}

		public T Create()
		{
			T instance = MonoBehaviour.Instantiate(Prefab);
			return instance;
		}

		public TComponent Create<TComponent>()
			where TComponent : Component
		{
			GameObject instance = Create() as GameObject;

			TComponent component = instance.GetComponent<TComponent>();
			return component;
		}
	}
}
