/*
 * Static helpers for GameObject hierarchies: find the topmost ancestor, the nearest ancestor
 * carrying a component or a named child's component, create empty objects under a parent, and
 * destroy all children. The GameObject overloads only forward the object's transform to the
 * Transform versions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
	public static class ObjectUtil
	{
		public static bool IsSceneRoot(GameObject gobj)
		{
			return gobj.transform.parent == null;
		}

		public static bool IsSceneRoot(Transform transform)
		{
			return transform.parent == null;
		}

		public static GameObject FindSceneRoot(GameObject gobj)
		{
			return FindSceneRoot(gobj.transform);
		}

		public static GameObject FindSceneRoot(Transform target)
		{
			while(target.parent != null)
			{
				target = target.parent;
			}
			return target.gameObject;
		}

		public static T FindParentOfType<T>(GameObject gobj)
			where T : Component
		{
			return FindParentOfType<T>(gobj.transform);
		}

		public static T FindParentOfType<T>(Transform target)
			where T : Component
		{
			// The search starts at the parent, so a component on target itself is never returned.
			Transform transform = target.parent;
			while(transform != null)
			{
				T comp = transform.gameObject.GetComponent<T>();
				if (comp != null)
				{
					return comp;
				}
				transform = transform.parent;
			}
			return null;
		}

		public static T FindChild<T>(Transform transform, string name)
			where T: class
		{
			// Find searches only direct children unless name is a slash-separated path.
			var child = transform.Find(name);
			var script = child.GetComponent<T>();

			return script;
		}

		public static GameObject CreateEmptyObject(string name, GameObject gobj)
		{
			return CreateEmptyObject(name, gobj.transform);
		}

		public static GameObject CreateEmptyObject(string name, Transform parent)
		{
			GameObject gobj = new GameObject(name);
			if (parent != null)
			{
				// Assigning parent this way keeps the world position, so localPosition is reset
				// afterwards to put the object at the parent's origin. eulerAngles is a world
				// rotation, so the object ends up unrotated in the world, not relative to its
				// parent.
				gobj.transform.parent = parent;
				gobj.transform.localPosition = Vector3.zero;
				gobj.transform.eulerAngles = Vector3.zero;
			}

			return gobj;
		}

		public static T CreateObjectWithComponent<T>(string name, Transform parent = null)
			where T : Component
		{
			GameObject gobj = CreateEmptyObject(name, parent);
			gobj.AddComponent<T>();
			return gobj.GetComponent<T>();
		}

		public static void DestroyAllChildren(Transform parent, bool destroyImmediate = false)
		{
			// Children are copied to a list first, so the loop never walks the hierarchy while
			// destroying it; this matters because DestroyImmediate removes objects at once.
			List<GameObject> toDestroy = new List<GameObject>(parent.childCount);

			foreach (Transform child in parent)
			{
				toDestroy.Add(child.gameObject);
			}

			if (destroyImmediate)
			{
				foreach (GameObject destroy in toDestroy)
				{
					GameObject.DestroyImmediate(destroy);
				}
			}
			else
			{
				foreach (GameObject destroy in toDestroy)
				{
					GameObject.Destroy(destroy);
				}
			}
		}
	}
}
