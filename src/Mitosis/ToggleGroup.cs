/*
 * Base for toggles combined from child toggles: each child added is subscribed to, so its changes
 * re-run Evaluate, and removal or clearing unsubscribes before dropping it. Each add, remove or
 * clear re-evaluates once; a batch add does so only after all children are in.
 */
using System.Collections.Generic;

namespace Mitosis
{
	public abstract class ToggleGroup : Toggle
	{
		#region Implementation
		protected List<Toggle> _children;
		public override List<Toggle> Children
		{
			get 
			{
				return _children;
			}
		}
		#endregion

		#region Construction
		protected ToggleGroup()
		{
			_children = new List<Toggle>();
		}

		/// <summary>
		/// The caller's list is copied into a fresh list, so later changes to it do not alter the
		/// children.
		/// </summary>
		protected ToggleGroup(List<Toggle> list)
		{
			_children = new List<Toggle>();

			Add(list.ToArray());
		}

		protected ToggleGroup(params Toggle[] list)
		{
			_children = new List<Toggle>();

			Add(list);
		}
		#endregion

		#region Semantics
		public virtual void Add(Toggle toggle)
		{
			_children.Add(toggle);
			toggle.ChangedEvent += OnChildValueChanged;
			Evaluate();
		}

		public virtual void Remove(Toggle toggle)
		{
			toggle.ChangedEvent -= OnChildValueChanged;
			_children.Remove(toggle);
			Evaluate();
		}

		public virtual void Add(params Toggle[] list)
		{
			for(int i = 0; i < list.Length; ++i)
			{
				_children.Add(list[i]);
				list[i].ChangedEvent += OnChildValueChanged;
			}

			Evaluate();
		}

		public virtual void Clear()
		{
			for(int i = 0; i < _children.Count; ++i)
			{
				_children[i].ChangedEvent -= OnChildValueChanged;
			}

			_children.Clear();

			Evaluate();
		}

		protected virtual void OnChildValueChanged(Toggle Toggle)
		{
			Evaluate();
		}
		#endregion

		#region Implementation
		protected override void CustomDispose()
		{
			// Going inactive first keeps Clear's final Evaluate from notifying observers.
			Active = false;
			Clear();
		}
		#endregion
	}
}
