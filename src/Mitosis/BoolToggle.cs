//////////////////////////////////////////////
// public class BoolToggle : Toggle
//////////////////////////////////////////////

// 
// BoolToggle has a simple true/false value. This is the base
// class for all logical toggles.
//
namespace Mitosis
{
    public class BoolToggle : Toggle
    {
        // CONSTRUCTORS --

        public BoolToggle(bool defaultValue=false)
        {
            DefaultValue = defaultValue;
            // The value is set on the backing field directly, so construction raises no change
            // event.
            this._value = defaultValue;
        }


        // PROPERTIES --

        public bool DefaultValue { get; set; }

        public void SetValue(bool value)
        {
            Value = value;
        }


        protected override void Evaluate()
        {
        }

        /// <summary>
        /// Represents an immutable boolean toggle.
        /// </summary>
        public class TrueFalseConstant : BoolToggle
        {
            public TrueFalseConstant(bool value) : base(value)
            {
            }

            protected override void Evaluate()
            {
            }

            protected override void InternalSetValue(bool value)
            {
                UnityEngine.Debug.LogWarning("TrueFalseConstant cannot be changed.");
            }
        }

        /// <summary>
        /// These shared constants refuse changes through InternalSetValue, so every caller can
        /// share the same instances.
        /// </summary>
        public static TrueFalseConstant TRUE = new TrueFalseConstant(true);
        public static TrueFalseConstant FALSE = new TrueFalseConstant(false);

    }
}
