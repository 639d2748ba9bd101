/*
 * Holds the negation of one wrapped toggle, updated when it changes, and reads false with no
 * child.
 */
namespace Mitosis
{
	public class NotToggle : ToggleGroup
	{
		#region Constructors
		public NotToggle(Toggle target) :
			base(new Toggle[] { target })
		{

		}
		#endregion

		#region Implementation
		protected override void Evaluate()
		{
			if(HasChildren)
			{
				Value = !Children[0].Value;
			}
			else
			{
				Value = false;
			}
		}
		#endregion
	}
}
