using System;

namespace Mitosis {

    // ObservableValue
    //
    // ObservableValue is a class the associates a comparable value with a "change" event.
    //
    // An event is raised whenever the "change" event should be issued. The event takes the "new" and "old" values.
    //
    // The value can be used like a regular value with implicit conversion from a ObservableValue instance to a value.
    //
    public class ObservableValue<T> : IObservable where T : struct {

        public event Action<T, T> ChangedEvent; // New, old
        protected T _value;

        public ObservableValue() {
            _value = default(T);
        }

        public ObservableValue(T value) {
            _value = value;
        }

        //
        // Query state and methods.
        // 
        public bool HasObservers {
            get { return ChangedEvent != null; }
        }

        // Returns the subscribed delegates.
        public Delegate[] GetSubscribers {
            get { return ChangedEvent == null ? null : ChangedEvent.GetInvocationList(); }
        }

        // Value
        // Property that notifies observers of a change of value. Just set Value like any other variable.
        public T Value {
            get { return _value; }
            set {
                // Equality check skips notification when the value does not change.
                if (_value.Equals(value)) {
                    return;
                }
                ChangeValue(value);
            }
        }

        // Use when one or more observers are expected.
        // Changes it's value "quietly" then invokes  the OnChange.
        public void ChangeValue(T value) {
            T oldValue = _value;
            _value = value;
            if (HasObservers) {
                ChangedEvent(_value, oldValue);
            }
        }

        // Test the reference if not a value type.
        public bool ReferenceEquals(ObservableValue<T> target) {
            return object.ReferenceEquals(this, target);
        }

        //
        // Object methods.
        //

        public static implicit operator T(ObservableValue<T> x) {
            return x.Value; // Automatic (implicit) conversion.
        }

        /// <summary>
        /// A null x throws.
        /// </summary>
        public static bool operator ==(ObservableValue<T> x, T y) {
            return x.Value.Equals(y);
        }

        public static bool operator !=(ObservableValue<T> x, T y) {
            return !x.Value.Equals(y);
        }

        public override bool Equals(object obj) {
            // As per the Microsoft coding conventions stated here: 
            // http://msdn.microsoft.com/en-us/library/ms229042.aspx

            if (obj == null) {
                return false;
            }

            // If parameter cannot be cast to ValueType object, return false.
            if (obj.GetType().IsValueType) {
                // A boxed value of another type compares false under its Equals.
                return Value.Equals((ValueType)obj);
            }

            ObservableValue<T> o = obj as ObservableValue<T>;

            if (o == null) {
                return false;
            }

            return Value.Equals(o.Value);
        }

        public override int GetHashCode() {
            // The hash follows the current value, so it shifts when Value changes while used as a
            // key.
            return Value.GetHashCode();
        }

    }
}
