using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	/// <summary>
	/// A new gem in a cell: a match's bomb, or a power-up or widget gem replacing the cell's gem,
	/// which is destroyed meanwhile. When the spawn ends the gem is put on the board and joins the
	/// gem layer; the effect finishes once the old gem is gone too. A merged bomb never lands and
	/// only starts its blast; a spawned blocker is added to the gem and shown.
	/// </summary>
	public class SpawnGemEffect : BaseEffect
	{
		private GemView _old;
		private GemView _new;
		private int _pending;

		protected override void OnReturnToFactory()
		{
			_old = null;
			_new = null;
			transform.localScale = Vector3.one;
		}

		public override void StartEffect(ElementalAction action, float delay)
		{
			switch (Element.Action)
			{
				case ActionElement.ActionType.MergeGem:
					// Next frame, so the blast elements of the same list listen before it starts.
					Updater.ExecuteNextFrame(Complete);
					return;

				case ActionElement.ActionType.SpawnBlocker:
					Updater.ExecuteNextFrame(OnBlockerSpawned);
					return;

				case ActionElement.ActionType.PregameTransform:
				case ActionElement.ActionType.WidgetTransform:
					_pending = 2;
					_old = ExtractElementGem(Element.Row, Element.Col);
					_old.TriggerDestroyViaMatch(OnOldDestroyed);
					break;

				default:
					_pending = 1;
					break;
			}
			_new = SpawnElementGem(OnSpawned, Element.SpawnEffect);
		}

		private void OnOldDestroyed(GemView gem)
		{
			GemLayer.RemoveGemView(_old);
			Parent.Parent.Factory.ReturnGemView(_old);
			_old = null;
			CheckFinished();
		}

		private void OnSpawned(GemView gem)
		{
			Parent.SyncronizeEffect(this);
			_new.AssignToGemLayer(GemView.CreationMethod.Spawn);
			GemLayer.AddGemView(_new);
			_new = null;
			CheckFinished();
		}

		private void OnBlockerSpawned()
		{
			Parent.SyncronizeEffect(this);
			GemLayer.GemsByRuid[Element.Gem.Ruid].CreateInitialBlockers();
			Complete();
		}

		private void CheckFinished()
		{
			_pending--;
			if (_pending == 0)
			{
				Complete();
			}
		}

		private void Complete()
		{
			Parent.UnblockEffect(this);
			Parent.FinishEffect(this);
		}
	}
}
