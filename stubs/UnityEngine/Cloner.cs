// Part of the Unity stand-in's Object.Instantiate: copies an object tree with its components' serialized
// fields, pointing references inside the tree at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly MethodInfo _memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, (SceneManagement.SceneData)null);
            go.SetActiveSilently(source.activeSelf);
            go.tag = source.tag;
            go.layer = source.layer;
            if (source.transform is RectTransform srcRect)
            {
                go.AttachTransform(new RectTransform());
                var rect = (RectTransform)go.transform;
                rect.anchorMin = srcRect.anchorMin; rect.anchorMax = srcRect.anchorMax; rect.pivot = srcRect.pivot; rect.sizeDelta = srcRect.sizeDelta;
            }
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.ComponentList)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachTo(go);
                go.ComponentList.Add(copy);
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.Children)
                go.transform.AdoptSilently(CloneTree(child.gameObject, map).transform);
            return go;
        }

        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component src && !(src is Transform)) CopyObjectFields(src, pair.Value, map, 0);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
        }

        static void CopyObjectFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, Remap(f.GetValue(src), map, depth + 1));
        }

        static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy here, whereas Unity's serializer gives a copy a
            // new instance for a null field of a serializable class.
            if (value == null || depth > 8) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map, depth), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(Remap(item, map, depth));
                return copy;
            }
            // Struct values are returned as they are, so object references inside a serializable
            // struct still point into the source tree; Unity's Instantiate redirects those
            // references to the copies too.
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsValueType)
            {
                object copy = _memberwiseClone.Invoke(value, null);
                CopyObjectFields(value, copy, map, depth);
                return copy;
            }
            return value;
        }
    }
}
