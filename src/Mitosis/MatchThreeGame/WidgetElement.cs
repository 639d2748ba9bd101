/*
 * Off-board collector that counts gems of one type toward a goal amount and signals when the goal
 * is reached. Counting has two phases: ReserveColorCollected raises a pending count as gems are
 * claimed, and NotifyColorCollected raises the real count when they arrive. IsAcceptingGems
 * refuses gems once the pending count reaches the goal, while an action is processing, or after a
 * one-time trigger has fired.
 */
using UnityEngine;
using System;

namespace Mitosis.MatchThreeGame
{
	public class WidgetElement : BoardElement
	{
		public event Action<WidgetElement> WidgetPendingEvent;
		public event Action<WidgetElement> WidgetTriggeredEvent;
		public event Action<WidgetElement> WidgetFinishedEvent;

		public WidgetData Widget { get; private set; }

		public WidgetInstanceModel InstanceData { get; private set; }

		public GemData CollectionGem { get; private set; }

		public int TargetAmount { get { return InstanceData.Goal.Amount; } }

		public int CurrentAmount { get; private set; }

		public int PendingAmount { get; private set; }

		public bool HasBeenTriggered { get; private set; }

		public bool IsInProcess { get; private set; }

		public WidgetElement(BoardState state, WidgetInstanceModel widget) : base(state)
		{
			InstanceData = widget;
			Widget = Match3Data.Widgets[widget.Name];
			CollectionGem = Match3Data.Gems[InstanceData.Goal.Name];
			CurrentAmount = 0;
			PendingAmount = 0;
			HasBeenTriggered = false;
			IsInProcess = false;
		}

		public void CopyData(WidgetElement that)
		{
			base.CopyData(that);
			CurrentAmount = that.CurrentAmount;
			PendingAmount = that.PendingAmount;
			HasBeenTriggered = that.HasBeenTriggered;
		}

		protected override void CustomDispose()
	    {
			Widget = null;
			InstanceData = null;
			CollectionGem = null;
		}

		public override TypeOfElement ElementType
	    {
			get { return TypeOfElement.Widget; }
		}

		public override bool IsOnboard
	    {
			get { return false; }
		}

		public void ReserveColorCollected()
		{
			PendingAmount++;
			if (PendingAmount >= TargetAmount)
			{
				if (WidgetPendingEvent != null)
					WidgetPendingEvent(this);
			}
		}

		/// <summary>
		/// On reaching the goal both counts drop by the target, so extra gems carry into the next
		/// cycle; with target 5, current 5 and pending 5 both return to 0. The widget then stays
		/// closed until NotifyProcessComplete.
		/// </summary>
		public void NotifyColorCollected()
		{
			CurrentAmount++;
			if (CurrentAmount >= TargetAmount)
			{
				CurrentAmount -= TargetAmount;
				PendingAmount -= TargetAmount;
				HasBeenTriggered = true;
				IsInProcess = true;

				if (WidgetTriggeredEvent != null)
					WidgetTriggeredEvent(this);
			}
		}

		public void NotifyProcessComplete()
		{
			IsInProcess = false;
			if (WidgetFinishedEvent != null)
				WidgetFinishedEvent(this);
		}

		public bool IsAcceptingGems()
		{
			if (InstanceData.TriggerOnce && HasBeenTriggered)
				return false;
			else
				return (!IsInProcess && PendingAmount < TargetAmount);
		}
	}
}
