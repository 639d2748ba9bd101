// Stand-in for Unity's Component, Behaviour and MonoBehaviour: lookups, enabled, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        GameObject _gameObject;
        internal virtual void AttachTo(GameObject go) { _gameObject = go; }

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public override string name { get { return _gameObject != null ? _gameObject.name : base.name; } set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
        public bool CompareTag(string t) { return _gameObject.CompareTag(t); }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return _gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { _gameObject.GetComponents(results); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { _gameObject.GetComponentsInChildren(includeInactive, results); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return _gameObject.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.SendMessage(methodName, value, options); }

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            StandInPlayer.ComponentDestroyed(this, gameObject.activeInHierarchy);
            gameObject.ComponentList.Remove(this);
            _destroyed = true;
        }
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) StandInPlayer.EnabledChanged(this, value);
            }
        }
        internal void SetEnabledSilently(bool value) { _enabled = value; }
        public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started, EnableSent;
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();


        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Coroutines.Add(co);
            co.Step(Coroutine.Phase.Start);
            return co;
        }
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Messages.Find(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Coroutines.ToArray()) if (co.Root == routine) co.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Coroutines.ToArray()) if (co.MethodName == methodName) co.Stop();
        }
        public void StopAllCoroutines() { foreach (Coroutine co in Coroutines.ToArray()) co.Stop(); }

        public void Invoke(string methodName, float time) { StandInPlayer.AddInvoke(this, methodName, time); }
        public void CancelInvoke() { StandInPlayer.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { StandInPlayer.CancelInvoke(this, methodName); }
        public bool IsInvoking(string methodName) { return StandInPlayer.IsInvoking(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }
}
