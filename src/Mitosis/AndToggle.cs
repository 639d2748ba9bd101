using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 
// AndToggle is true if all children are true. This is false if it has no children, or if any are false.
// It calculates this internally an event based system.
//
namespace Mitosis
{
    public class AndToggle : ToggleGroup
    {
        // INIT / SHUTDOWN --

        public AndToggle()
        {
        }

        public AndToggle(List<Toggle> list) : base(list)
        {
            
        }

        public AndToggle(params Toggle[] list) : base(list)
        {
        }


        // PRIVATE --

        protected override void OnChildValueChanged(Toggle toggle)
        {
            // A false child short-circuits to false. A true child needs a full rescan, because
            // other children may still be false.
            if (toggle.Value == false)
            {
                Value = false;
            }
            else
            {
                Evaluate();
            }
        }

        protected override void Evaluate()
        {

            // Any false? default to false.
            for (int i = 0; i < Children.Count; ++i)
            {
                if (Children[i].Value == false)
                {
                    Value = false;
                    return;
                }
            }

            // We're done. return if we have children.
            Value = Children.Count > 0;
        }
    }
}
