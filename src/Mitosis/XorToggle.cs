/*
 * True only when exactly one child is true: [true, false] gives true, while [true, true] or no
 * children give false. The scan stops at the second true child.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class XorToggle : ToggleGroup
	{
		public XorToggle() : base()
		{

		}

		public XorToggle(List<Toggle> list) : base(list)
		{

		}

		public XorToggle(params Toggle[] list) : base(list)
		{

		}

		#region Implementation
		protected override void OnChildValueChanged(Toggle Toggle)
		{
			Evaluate();
		}

		protected override void Evaluate()
		{
			bool result = false;

			for(int i = 0; i < Children.Count; ++i)
			{
				if(Children[i].Value)
				{
					if(result)
					{
						Value = false;
						return;
					}
					else
					{
						result = true;
					}
				}
			}

			Value = result;
		}
		#endregion
	}
}
