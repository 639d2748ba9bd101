/*
 * Binds one ObservableObject to a handler for replacement of its target, plus an optional handler
 * for changes inside the target, and forwards each event. Set clears any earlier binding and
 * subscribes to both events. By default it then calls the change handler once, passing the current
 * target as both new and old value so callers can initialise. Clear unsubscribes and also runs
 * from the finalizer. The implicit conversion returns the observed target, or null when nothing is
 * bound.
 */
using System;

namespace Mitosis {


    // Later only concerned with the value, not changes to it, wire in one of these.
    //
    public class ObjectObserver<T> where T : class{
        protected ObservableObject<T> _observed = null;
        protected Action<T, T> _changeHandler = null;
        protected Action<T> _contentChangedHandler = null;

        public ObjectObserver() {
            // unbound observer can be used with Set.
        }

        public ObjectObserver(ObservableObject<T> observed, Action<T, T> changeHandler, Action<T> contentChangeHandler = null, bool triggerHandler = true) {
            Set(observed, changeHandler, contentChangeHandler, triggerHandler); // set observed target, change handler.
        }

        /// <summary>
        /// While subscribed, the observed object's events keep this observer reachable. The
        /// finalizer therefore cannot run until Clear is called or the observed object itself
        /// becomes unreachable.
        /// </summary>
        ~ObjectObserver() {
            Clear();
        }

        public void Set(ObservableObject<T> observed, Action<T, T> changeHandler, Action<T> contentChangeHandler = null, bool triggerHandler = true) {
            Clear();
            _observed = observed;
            _changeHandler = changeHandler;
            _contentChangedHandler = contentChangeHandler;

            // Set needs a non-null observed object, because it is dereferenced here.
            _observed.ChangedEvent += OnChange;
            _observed.ContentChangedEvent += OnContentChange;

            if (triggerHandler) {
                OnChange(_observed.target, _observed.target);
            }

        }

        public void Clear() {
            if (_observed != null) {
                _observed.ChangedEvent -= OnChange;
                _observed.ContentChangedEvent -= OnContentChange;
                _observed = null;
                _changeHandler = null;
                _contentChangedHandler = null;
            }
        }

        protected void OnChange(T newValue, T oldValue) {
            // Null handlers are allowed and simply drop the event.
            if (_changeHandler != null) {
                _changeHandler(newValue, oldValue);
            }
        }

        protected void OnContentChange(T content) {
            if (_contentChangedHandler != null) {
                _contentChangedHandler(content);
            }
        }

        public static implicit operator T(ObjectObserver<T> x) {
            if (x._observed == null) {
                return null;
            }
            return x._observed.target;
        }

    }
}
