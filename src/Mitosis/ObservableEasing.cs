using System;

namespace Mitosis {

    // ObservableEasing
    // Encapsulates a Penner easing function, one or more ObservableEasings may be combined into an ObservableEasingSet.
    public class ObservableEasing : ObservableValue<double> {
        public const double USE_DEFUALT_DURATION = -1.0;

        public event Action<Mitosis.ObservableEasing> EasingInterruptedEvent;
        public event Action<Mitosis.ObservableEasing> EasingCompleteEvent;

        public EasingUtil.Envelope Envelope { get; private set; }
        public double CurrentTime { get; private set; }
        public double DefaultDuration { get; private set; }
        public bool IsEasing { get; private set; }

        private ObservableEasing(EasingUtil.Type type, double startValue, double endValue, double defaultDuration) {
            // The envelope runs from startValue to endValue until a new target is set.
            Envelope = new EasingUtil.Envelope(type, startValue, endValue, defaultDuration);
            CurrentTime = 0;
            DefaultDuration = defaultDuration;
            IsEasing = false;

            // Sets the value directly to the envelope start.
            ChangeValue(startValue);    // Start somewhere.
        }

        /// <summary>
        /// Start and end are equal, so nothing moves until SetNewEasingTarget.
        /// </summary>
        private static ObservableEasing CreateAccumulatorEasement(EasingUtil.Type type, double startValue, double defaultDuration) {
            ObservableEasing accum = new ObservableEasing(type, startValue, startValue, defaultDuration);
            return accum; // Just return a static accumulator easing and let the user do with it what they may, see Lasting sample.
        }

        // Do a single easement from some value to another with customized duration.
        public ObservableEasing CreateOneOffEasment(EasingUtil.Type type, double startValue, double endValue, double duration, bool startImmdiately = false) {
            // The one-off eases from startValue to endValue once started.
            ObservableEasing accum = new ObservableEasing(type, startValue, endValue, duration);
            if (startImmdiately) {
                accum.StartEasing();
            }
            return accum;
        }

        // Easement functions need parameters, call to setup the parameters for the next easement.
        // endValue is the target
        // duration ununsed, so it takes currenValue to endValue, but it can be specificed if it makes sense.
        // startImmdiately if true starts this easement immediately else call StartEasing.
        public void SetNewEasingTarget(double endValue, double duration = USE_DEFUALT_DURATION, bool startImmdiately = true) {
            if (IsEasing) {
                if (EasingInterruptedEvent != null) {
                    EasingInterruptedEvent(this);
                }
                StopEasing();
            }

            // Starts from the current value, so an interrupted ease continues smoothly.
            Envelope.StartValue = Value; // End from the current value, whatever it is already.
            CurrentTime = 0.0;
            Envelope.EndValue = endValue;
            // The sentinel -1 selects DefaultDuration; any other value is used as given.
            Envelope.Duration = duration == USE_DEFUALT_DURATION ? DefaultDuration : duration;

            if (startImmdiately) {
                StartEasing();
            }
        }

        // Call when we should perform the easement.
        public void StartEasing() {
            if (IsEasing) {
                if (EasingInterruptedEvent != null) {
                    EasingInterruptedEvent(this);
                }
                StopEasing();
            }
            // Only sets the flag; advancing CurrentTime happens outside this class.
            IsEasing = true; // This easement is now active.
        }

        // Immediately set the value to the target end of the envelope.
        // Or call to conclude easing immediately and reset the envelope for next easement.
        public void Bang() {

            // Does nothing when not easing.
            if (IsEasing == false) {
                return;
            }

            StopEasing();
            Reset();

            if (EasingCompleteEvent != null) {
                // The completion event receives this easing.
                EasingCompleteEvent(this);
            }

        }

        // Reset the envelop variables, and set the value at the end of the envelope.
        private void Reset() {
            Envelope.StartValue = Envelope.EndValue;
            CurrentTime = 0.0;

            // Raises ChangedEvent even if the value already equals the end.
            ChangeValue(Envelope.EndValue);
        }

        //
        // Internal
        //

        private void StopEasing() {
        }
    }
}
