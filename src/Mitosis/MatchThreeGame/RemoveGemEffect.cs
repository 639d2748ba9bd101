namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// A gem leaving the board (matched, bombed, consumed, destroyed, imported, hit by a rainbow):
	/// once triggered and free of blockers it unblocks its ruid, then flies to its HUD goal or
	/// widget, or plays the destruction its element names, and finishes, which removes it from the
	/// board.
	/// </summary>
	public class RemoveGemEffect : BaseExtractableGemEffect
	{
		private HudGoalView _goal;
		private WidgetView _widget;

		protected override void CustomStart()
		{
			_goal = null;
			_widget = null;
		}

		protected override void CustomProcess()
		{
			Parent.UnblockEffect(this);

			if (Element.CollectToHud)
			{
				_goal = Hud.GoalByColor[(int)_gem.Data.Color];
				_goal.NotifyCollectionStarted();
				if (Element.Action == ActionElement.ActionType.RemoveGemConsume)
				{
					Parent.StartVisualEffect(BezierEffect.CreateConsumeToHud(Parent, origRow, origCol, OnCollected));
				}
				else
				{
					Parent.StartVisualEffect(BezierEffect.CreateCollectToHud(Parent, origRow, origCol, OnCollected));
				}
				return;
			}

			if (Element.Widget != null)
			{
				_widget = Board.WidgetsByRuid[Element.Widget.Ruid];
				_widget.NotifyCollectionStarted();
				Parent.StartVisualEffect(BezierEffect.CreateCollectToWidget(Parent, origRow, origCol, OnCollected));
				return;
			}

			if (Element.Action == ActionElement.ActionType.ImportGem)
			{
				_gem.TriggerImport(OnDestroyed);
				return;
			}

			switch (Element.DestroyEffect)
			{
				case Match3.DestroyVisualEffect.Bomb:
					_gem.TriggerDestroyViaBomb(OnDestroyed);
					break;
				case Match3.DestroyVisualEffect.Flame:
					_gem.TriggerDestroyViaFlame(OnDestroyed);
					break;
				case Match3.DestroyVisualEffect.Rainbow:
					_gem.TriggerHitByRainbow();
					_gem.TriggerDestroyViaRainbow(OnDestroyed);
					break;
				default:
					_gem.TriggerDestroyViaMatch(OnDestroyed);
					break;
			}
		}

		private void OnCollected(BezierEffect bezier)
		{
			if (_goal != null)
			{
				_goal.NotifyCollected();
			}
			if (_widget != null)
			{
				_widget.NotifyCollected();
			}
			Parent.FinishEffect(this);
		}

		private void OnDestroyed(GemView gem)
		{
			Parent.FinishEffect(this);
		}
	}
}
