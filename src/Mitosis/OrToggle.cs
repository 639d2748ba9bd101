/*
 * True while any child toggle is true, and false with no children. A child turning true sets the
 * result at once; a child turning false forces a rescan of all children.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public class OrToggle : ToggleGroup
	{
		public OrToggle() : base()
		{

		}

		public OrToggle(List<Toggle> list) : base(list)
		{

		}

		public OrToggle(params Toggle[] list) : base(list)
		{

		}

		#region Implementation
		protected override void OnChildValueChanged(Toggle Toggle)
		{
			if(Toggle.Value)
			{
				Value = true;
			}
			else
			{
				Evaluate();
			}
		}

		protected override void Evaluate()
		{
			for(int i = 0; i < Children.Count; ++i)
			{
				if(Children[i].Value)
				{
					Value = true;
					return;
				}
			}

			Value = false;
		}
		#endregion
	}
}
