/*
 * Base for pooled visual effects on the match-three board. A pool calls FactoryInitialize to bind
 * Parent and Element, a subclass runs StartEffect, and FactoryReturn or Dispose tear down through
 * OnReturnToFactory and clear Parent. Every board property reads through Parent, so they work only
 * between initialization and return. The helpers either lift an existing gem view off the gem
 * layer or spawn a new one under this effect.
 */
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
	// ============================================================
	public abstract class BaseEffect : MonoBehaviour {
		// ============================
		// properties
		// ============================
		public EffectsView Parent { get; protected set; }
		public Match3State State { get { return Parent.Parent.State; } }
		public HudView Hud { get { return Parent.Parent.Hud; } }
		public BoardView Board { get { return Parent.Parent.Board; } }
		public GemLayerView GemLayer { get { return Parent.Board.GemLayerView; } }
		public DigLayerView DigLayer { get { return Parent.Board.DigLayerView; } }
        public ActionElement Element { get; protected set; }

		// ============================
		// protected vars
		// ============================
		private bool _disposed = false;

		// ============================
		// abstract methods
		// ============================
		protected abstract void OnReturnToFactory();
		public abstract void StartEffect(ElementalAction action, float delay);

		// ============================
		// methods
		// ============================
		public void Dispose() {
			// Makes this teardown run at most once per instance; FactoryReturn does not check this
			// flag, and unlike it, Dispose leaves Element in place.
			if (_disposed) {
				return;
			}
			_disposed = true;
			OnReturnToFactory();
			Parent = null;
		}

		// ============================
		public void FactoryInitialize(EffectsView parent, ActionElement element) {
			Parent = parent;
			Element = element;
		}
		public void FactoryReturn() {	
			OnReturnToFactory();
			Parent = null;
			// The element goes back to its own pool and is nulled, so a repeated return does not
			// release it a second time.
			if (Element != null) {
				Element.ReturnToPool();
				Element = null;
			}
		}

		// ============================
		// helper methods
		// ============================
		protected GemView ExtractElementGem(int row, int col) {
			GemView result = null;

			// The effect is activated and moved under the effects view before the gem is taken,
			// and a gem view must exist at row, col.
			gameObject.SetActive(true);
			transform.SetParent(Parent.transform);

            result = GemLayer.TryGetGemAt(row, col);
			result.ExtractFromGemLayer(transform);
			// The effect takes the gem's current world position, read before the gem's local
			// position is reset below.
			transform.position = result.transform.position;

			// always start local position at zero
			result.transform.localPosition = Vector3.zero;
			result.TriggerReset();

			return result;
		}

		// ============================
		protected GemView SpawnElementGem(
            GemView.GemActionHandler onSpawnComplete, 
            Match3.SpawnVisualEffect spawnEffect
        ) {
            GemView result = SpawnGemElementWithoutAnim();

            // Only Match, Pregame and Widget start a spawn animation; any other value returns the
            // gem unanimated, and onSpawnComplete is not called here.
            switch (spawnEffect) {
            case Match3.SpawnVisualEffect.Match:
                result.TriggerSpawnViaMatch(onSpawnComplete);
                break;
            case Match3.SpawnVisualEffect.Pregame:
                result.TriggerSpawnViaPregameBoost(onSpawnComplete);
                break;
            case Match3.SpawnVisualEffect.Widget:
                result.TriggerSpawnViaWidget(onSpawnComplete);
                break;
            }

			return result;
        }

        protected GemView SpawnGemElementWithoutAnim() {
            GemView result = null;

            gameObject.SetActive(true);
            transform.SetParent(Parent.transform);
            transform.position = GemLayer.AnchorsWorldCoords[Element.Row, Element.Col];

            result = Parent.Parent.Factory.RequestGemView(Board, Element.Gem);
            result.transform.SetParent(transform);
			transform.localScale = Parent.Parent.Layout.BoardScaleVector;
            result.transform.localPosition = Vector3.zero;
            result.gameObject.SetActive(true);

            return result;
        }
	}

} // end namespace
