// Stand-in for Unity's GameObject: components, active flags, tags and layers, scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal SceneData SceneOf;
        bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, SceneManager.GetActiveScene().Data, components) { }
        internal GameObject(string name, SceneData scene, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            AttachTransform(rect ? new RectTransform() : new Transform());
            if (scene != null) MoveToScene(scene);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal void AttachTransform(Transform t)
        {
            t.AttachTo(this);
            if (ComponentList.Count > 0 && ComponentList[0] is Transform old)
            {
                t.TakeHierarchyFrom(old);
                old._destroyed = true;
                ComponentList[0] = t;
            }
            else ComponentList.Insert(0, t);
            transform = t;
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is stored as the tag in this stub, unlike Unity, which throws a
        /// UnityException when the tag being set is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here with no range check, while Unity only takes layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return ActiveInTree && !IsAsset; } }
        internal bool ActiveInTree { get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.ActiveInTree); } }
        public bool CompareTag(string t) { return tag == t; }
        internal bool IsAsset { get { return transform.root.gameObject.SceneOf == null; } }

        internal void MoveToScene(SceneData scene)
        {
            SceneOf?.Roots.Remove(this);
            SceneOf = scene;
            if (scene != null && transform.parent == null && !scene.Roots.Contains(this)) scene.Roots.Add(this);
        }

        internal void SetActiveSilently(bool value) { _activeSelf = value; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after) StandInPlayer.HierarchyActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) AttachTransform(new RectTransform());
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.AttachTo(this);
            ComponentList.Add(c);
            if (activeInHierarchy) StandInPlayer.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return ComponentList.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return ComponentList.Where(c => !c._destroyed).OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return ComponentList.Where(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>(GetComponents(type));
            foreach (Transform child in transform.Children) CollectInChildren(child.gameObject, type, includeInactive, found);
            return found.ToArray();
        }
        // The object searched is always included, even inactive; below it, inactive objects only with includeInactive.
        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.ActiveInTree) return;
            found.AddRange(go.GetComponents(type));
            foreach (Transform child in go.transform.Children) CollectInChildren(child.gameObject, type, includeInactive, found);
        }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component c in ComponentList.ToArray().Reverse())
                if (!(c is Transform)) StandInPlayer.ComponentDestroyed(c, wasActive);
            if (transform.parent != null) transform.parent.Children.Remove(transform);
            SceneOf?.Roots.Remove(this);
            foreach (Component c in ComponentList) c._destroyed = true;
            _destroyed = true;
        }
    }
}
