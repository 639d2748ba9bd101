using System;
using System.Collections.Generic;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// Plays the state's action lists: each element is taken out of its action and played by its
    /// pooled effect. An effect unblocks the ruid it targets (starting the effects waiting for it),
    /// may synchronize (the element's change is made on the board there) and finishes (the change
    /// is made if it was not yet, and the effect goes back to its pool). Visuals are complete when
    /// no effect plays and no widget waits to be told its effect is done.
    /// </summary>
    public class EffectsView : DisposableBehaviour
    {
        public event Action<int> RuidUnblockedEvent;
        public event Action<int, int> RainbowSequenceCompleteEvent;

        public Match3View Parent { get; private set; }
        public Match3State State { get { return Parent.State; } }
        public BoardView Board { get { return Parent.Board; } }

        private readonly List<BaseEffect> _effects = new List<BaseEffect>();
        private readonly HashSet<ActionElement> _applied = new HashSet<ActionElement>();
        private WidgetElement _widgetInProcess;

        public static EffectsView Create(Match3View parent)
        {
            EffectsView view = ObjectUtil.CreateObjectWithComponent<EffectsView>("EffectsView", parent.transform);
            view.Parent = parent;
            parent.State.Phase.ChangedEvent += view.Phase_ChangedEvent;
            return view;
        }

        protected override void CustomDispose()
        {
            State.Phase.ChangedEvent -= Phase_ChangedEvent;
            _effects.Clear();
            _applied.Clear();
            _widgetInProcess = null;
        }

        /// <summary>
        /// The second argument is kept for the caller's signature; every list plays the same way.
        /// </summary>
        public void ProcessActionList(ActionList actions, bool isDynamicMove)
        {
            foreach (IAction action in actions.Actions)
            {
                ElementalAction elemental = action as ElementalAction;
                for (int i = 0; i < action.ElementCount; ++i)
                {
                    ActionElement element = action.Elements[i];
                    if (element == null)
                    {
                        continue;
                    }
                    // The effect owns the element from here; the list's reset no longer pools it.
                    elemental.ExtractElement(element);
                    BaseEffect effect = Parent.Factory.RequestEffect(EffectTypeFor(element.Action), this, element);
                    _effects.Add(effect);
                    effect.StartEffect(elemental, element.Delay);
                }
            }
        }

        /// <summary>
        /// Plays an effect made by another effect (a bezier, a beam).
        /// </summary>
        public void StartVisualEffect(BaseEffect effect)
        {
            _effects.Add(effect);
            effect.StartEffect(null, 0f);
        }

        public void UnblockEffect(BaseEffect effect)
        {
            int ruid = effect.Element.TargetRuid;
            if (ruid != ActionElement.NO_RUID && RuidUnblockedEvent != null)
            {
                RuidUnblockedEvent(ruid);
            }
        }

        public void SyncronizeEffect(BaseEffect effect)
        {
            Apply(effect.Element);
        }

        public void FinishEffect(BaseEffect effect)
        {
            ActionElement element = effect.Element;
            Apply(element);
            _applied.Remove(element);
            _effects.Remove(effect);

            if (element.Action == ActionElement.ActionType.RainbowSequence && RainbowSequenceCompleteEvent != null)
            {
                RainbowSequenceCompleteEvent(element.Row, element.Col);
            }
            EffectFactoryPool.PoolsByType[effect.GetType()].Return(effect);
        }

        public bool CheckVisualsComplete()
        {
            return _effects.Count == 0 && _widgetInProcess == null;
        }

        /// <summary>
        /// A widget being processed is told its effect is done once its action list has played.
        /// </summary>
        void Update()
        {
            if (_widgetInProcess != null && _effects.Count == 0)
            {
                WidgetElement widget = _widgetInProcess;
                _widgetInProcess = null;
                widget.NotifyProcessComplete();
            }
        }

        private void Phase_ChangedEvent(Match3State.PlayPhase newValue, Match3State.PlayPhase oldValue)
        {
            if (newValue == Match3State.PlayPhase.ProcessingWidget)
            {
                foreach (WidgetElement widget in State.Board.Widgets)
                {
                    if (widget.IsInProcess)
                    {
                        _widgetInProcess = widget;
                    }
                }
            }
        }

        private void Apply(ActionElement element)
        {
            if (_applied.Add(element))
            {
                element.Apply();
            }
        }

        private static Type EffectTypeFor(ActionElement.ActionType action)
        {
            switch (action)
            {
                case ActionElement.ActionType.BombBlast: return typeof(BombBlastEffect);
                case ActionElement.ActionType.Dig: return typeof(DigEffect);
                case ActionElement.ActionType.ExplodeStandard: return typeof(ExplodeStandardBombEffect);
                case ActionElement.ActionType.ExplodeRainbow: return typeof(ExplodeRainbowBombEffect);
                case ActionElement.ActionType.FatigueBlocker: return typeof(BlockerFatigueEffect);
                case ActionElement.ActionType.RainbowSequence: return typeof(RainbowSequenceEffect);
                case ActionElement.ActionType.SpawnCoins: return typeof(FinaleCoinEffect);
                case ActionElement.ActionType.SpreadCarpet:
                case ActionElement.ActionType.SwapSpreadCarpet: return typeof(CarpetSpawnEffect);
                case ActionElement.ActionType.FinaleTransform: return typeof(FinaleTransformEffect);
                case ActionElement.ActionType.SpawnGem:
                case ActionElement.ActionType.MergeGem:
                case ActionElement.ActionType.PregameTransform:
                case ActionElement.ActionType.WidgetTransform:
                case ActionElement.ActionType.SpawnBlocker: return typeof(SpawnGemEffect);
                default: return typeof(RemoveGemEffect);
            }
        }
    }
}
