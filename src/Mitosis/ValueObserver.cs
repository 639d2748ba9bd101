using System;

#pragma warning disable 660,661

namespace Mitosis{

    // Intended to provide a way to attach and manage
    // Later only concerned with the value, not changes to it, wire in one of these.
    public class ValueObserver<T> where T : struct{

        protected ObservableValue<T> _observed = null;
        protected Action<T, T> _changeHandler = null;

        public ValueObserver() {
            // unbound observer can be used with Set.
        }

        public ValueObserver(ObservableValue<T> observed, Action<T, T> changeHandler, bool triggerHandler = true) {
            Set(observed, changeHandler, triggerHandler); // set observed target, change handler.
        }

        ~ValueObserver() {
            Clear();
        }

        /// <summary>
        /// Detaches first so one observer listens to only one value.
        /// </summary>
        public void Set(ObservableValue<T> observed, Action<T, T> changeHandler, bool triggerHandler = true) {
            Clear();
            _observed = observed;
            _changeHandler = changeHandler;

            _observed.ChangedEvent += OnChange;

            if (triggerHandler) {
                // The initial call passes the current value as both new and old.
                OnChange(_observed.Value, _observed.Value);
            }

        }

        // Detach event and remove references to mode and handler.
        public void Clear() {

            if (_observed != null) {
                _observed.ChangedEvent -= OnChange;

                _observed = null;
                _changeHandler = null;
            }

        }

        protected void OnChange(T newValue, T oldValue) {
            if (_changeHandler != null) {
               _changeHandler(newValue, oldValue);
            }
        }

        // implicit converion returns underlying _observed.Value
        public static implicit operator T(ValueObserver<T> x) {
            // An unbound observer yields default(T).
            if (x._observed == null) {
                return default(T);
            }
            return x._observed.Value;
        }

    }

}
