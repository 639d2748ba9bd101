/*
 * Holds a reference and raises ChangedEvent with the new and old values when it is replaced. It
 * raises ContentChangedEvent when a caller reports a change inside the held object. Assigning
 * target skips the event when the same reference is set again, while ChangeValue always raises it.
 */
using System;

namespace Mitosis {

    // ObservableObject
    // Like ObservableValue but for objects.
    // This allows objects stored in a ObservableObject to be observed.
    public class ObservableObject<T> where T : class {

        public event Action<T, T> ChangedEvent; // New, old
        public event Action<T> ContentChangedEvent;

        protected T _target;

        public ObservableObject() {
            _target = null;
        }

        public ObservableObject(T value) {
            _target = value;
        }

        public T target { // target
            get { return _target; }
            set {
                // T is constrained only to class, so == compares references here, and an equal but
                // distinct object still raises the event.
                if (_target == value) {
                    return;
                }
                ChangeValue(value);
            }
        }

        public void ChangeValue(T value) {
            T oldValue =  _target;
			_target = value;
            if (ChangedEvent != null) {
                ChangedEvent(_target, oldValue);
            }
        }

        /// <summary>
        /// Changes inside the target are not detected, so callers must invoke this after changing
        /// the object.
        /// </summary>
        public void ContentChanged() {
            if(ContentChangedEvent != null) {
                ContentChangedEvent(_target );
            }
        }

        public static implicit operator T(ObservableObject<T> x) {
            return x.target; // Automatic (implicit) conversion.
        }

    }
}
