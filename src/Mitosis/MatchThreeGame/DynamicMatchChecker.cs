using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{
    public class DynamicMatchChecker : DisposableObject
    {
        private const int INITIAL_CAPACITY = 16;

        protected Dictionary<int, GemElement> _candidates = new Dictionary<int, GemElement>(INITIAL_CAPACITY);
        protected List<GemElement> _retired = new List<GemElement>(INITIAL_CAPACITY);

        public BoardState State { get; private set; }
        public bool HasPendingCandidates { get { return _candidates.Count > 0; } }
    
        public DynamicMatchChecker(BoardState state)
        {
            State = state;
            State.DynamicMatchEvent += OnDynamicMatch;
        }

        protected override void CustomDispose()
        {
            State.DynamicMatchEvent -= OnDynamicMatch;
            State = null;

            _candidates.Clear();
        }

        /// <summary>
        /// Expired gems are collected first and handled after the loop, because checking a match
        /// can remove candidates through OnDynamicMatch.
        /// </summary>
        public void UpdateSimulation(float timeDelta)
        {
            // Tick down clocks on existing candidates.
            foreach (var gem in _candidates.Values)
            {
                gem.DynamicCheckTime -= timeDelta;
                if (gem.DynamicCheckTime <= 0f)
                {
                    _retired.Add(gem);
                }
            }

            // Check any retired for dynamic match
            foreach (var gem in _retired)
            {
                if (gem.IsPendingDestruction == false && gem.Cell != null && gem.Cell.IsLocked == false)
                {
                    State.NotifyCheckForDynamicMatch(gem);
                }

                // Only remove if it didn't just match.
                if (_candidates.ContainsKey(gem.Ruid))
                {
                    _candidates.Remove(gem.Ruid);
                }
            }
            _retired.Clear();
        }

        public void ProcessStartSwap(GemElement gem)
        {
            // Prevent match timer from counting down while respairing from a previous swap.
            if (_candidates.ContainsKey(gem.Ruid))
            {
                _candidates.Remove(gem.Ruid);
            }
        }

        public void ProcessEndSwap(GemElement gem)
        {
            // Make sure it can be checked against again once it comes to rest again.
            if (!gem.IsPendingDestruction)
            {
                AddCandidate(gem);
            }
        }

        public void AddCandidate(GemElement gem)
        {
            // Adding the gem again only resets its delay; it never adds a duplicate.
            gem.DynamicCheckTime = Match3Data.Global.DynamicCheckDelay;
            if (!_candidates.ContainsKey(gem.Ruid))
            {
                _candidates.Add(gem.Ruid, gem);
            }
        }

        /// <summary>
        /// Runs during NotifyCheckForDynamicMatch, so matched gems that are still waiting are
        /// dropped from the candidates.
        /// </summary>
        void OnDynamicMatch(MoveResult result)
        {
            // If one of the matched gems is a candidate, prevent it from checking until some amount of time has passed.
            for (int i = 0; i < result.TargetCount; ++i)
            {
                var gem = State.TryGetGemAt(result.Targets[i].Row, result.Targets[i].Col);
                if (gem != null && _candidates.ContainsKey(gem.Ruid))
                {
                    _candidates.Remove(gem.Ruid);
                }
            }
        }
    }
}
