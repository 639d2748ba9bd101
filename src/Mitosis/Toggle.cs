/*
 * Base for observable boolean conditions: subclasses compute Value in Evaluate, and assigning
 * Value raises ChangedEvent only when it actually changes, the toggle is Active and something
 * listens. Toggles compare, hash and convert to bool through their current Value, so two distinct
 * toggles with the same value are Equal.
 */
using System;
using System.Collections.Generic;

namespace Mitosis
{
	public abstract class Toggle : DisposableObject
	{
		#region Implementation
		public bool HasObservers
		{
			get
			{
				return ChangedEvent != null;
			}
		}

		public bool Active { get; set; }

		protected bool _value;
		public bool Value
		{
			get
			{
				return _value;
			}

			protected set
			{
				InternalSetValue(value);
			}
		}

		protected virtual void InternalSetValue(bool value)
		{
			if(_value == value)
			{
				return;
			}

			_value = value;

			// Setting Active to false lets a toggle update silently; ToggleGroup disposal relies
			// on this while clearing its children.
			if(Active && HasObservers)
			{
				ChangedEvent(this);
			}
		}

		/// <summary>
		/// Leaf toggles report null, which HasChildren treats as having no children.
		/// </summary>
		public virtual List<Toggle> Children
		{
			get
			{
				return null;
			}
		}

		public bool HasChildren
		{
			get
			{
				return (Children != null) && (Children.Count > 0);
			}
		}

		public event Action<Toggle> ChangedEvent;
		#endregion

		#region Construction
		protected Toggle()
		{
			Active = true;
		}

		protected override void CustomDispose()
		{
		}
		#endregion

		#region Semantics
		public bool ReferenceEquals(Toggle target)
		{
			return object.ReferenceEquals(this, target);
		}

		public static implicit operator bool(Toggle x)
		{
			return x.Value;
		}

		public static bool operator ==(Toggle x, bool y)
		{
			return x.Value == y;
		}

		public static bool operator !=(Toggle x, bool y)
		{
			return (x.Value != y);
		}

		public override bool Equals(object obj)
		{
			if(obj == null)
			{
				return false;
			}

			// A boxed bool compares against Value, so a toggle holding true equals true.
			if(obj.GetType() == typeof(bool))
			{
				return Value == ((bool)obj);
			}

			Toggle toggle = obj as Toggle;

			if(toggle == null)
			{
				return false;
			}

			return (Value == toggle.Value);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return GetType().Name + "(" + Value + ")";
		}
		#endregion

		#region Implementation
		protected abstract void Evaluate();

		public static bool operator !(Toggle x)
		{
			return !x.Value;
		}
		#endregion
	}
}
