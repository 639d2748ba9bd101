/*
 * Unity component that hosts one match-three session and publishes itself as the static Instance.
 * CreatePlayer loads the zone's asset bundle, builds Match3State and fills the view; StartGame
 * then starts the state and the music, and Update forwards each frame's delta to the state.
 * RestartGame disposes the session and rebuilds it on the same component from the same board.
 * OnGameOver turns the HUD outcome into GameResults, raises GameOverEvent and logs the level end,
 * while disposal unloads the bundle and disposes view and state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavinix;

namespace Mitosis.MatchThreeGame
{
    public class Match3Player : DisposableBehaviour, IGamePlayer
    {
        public Match3View View;

        public static event Action<Match3Player> OnAnyMatch3PlayerAwake;
        public static Match3Player Instance { get; private set; }
        public event Action<Match3Constants.GameResults> GameOverEvent;
        public event Action ExitEvent;

        public static bool IsEndOfGameInProcess
        {
            // False when no player exists; otherwise true if the state is missing or the state
            // reports its end-of-game sequence running.
            get { return (Instance != null) && (Instance.State == null || Instance.State.IsEndOfGameInProcess); }
        }
        public Match3Constants.Difficulty Difficulty { get; private set; }
        public Match3State State { get; private set; }
        public string ZoneBundleName { get; private set; }

        bool _playerQuit;
        private float startGameTimestamp;
        private float gameOverTimeStamp;

        public IGamePlayer CreatePlayer(IBoardModel boardModel, Match3Constants.Difficulty difficulty)
        {
            Instance = this;

            var model = boardModel as BoardModel;

            // The zone number is padded to two digits, so zone 7 loads "m3zone07".
            ZoneBundleName = "m3zone" + model.Zone.ToString("00");
            AssetManager.LoadBundle(ZoneBundleName);

            State = new Match3State(model, difficulty);
            View.Populate(Instance.State);

            _playerQuit = false;

            // Clears the flag so this component, which RestartGame reuses after DestroyPlayer
            // disposed it, counts as live again.
            Disposed = false;

            // Swaps the preloaded dialog bundles from the meta set to the match-three set, only
            // when both managers exist.
            if (UIDialogManager.Instance != null && GlobalGameDataManager.Instance != null)
            {
                UIDialogManager.UnloadBundlePreLoad(GlobalGameDataManager.MetaGlobalData.DialogModels);
                UIDialogManager.LoadBundlePreLoad(GlobalGameDataManager.M3GlobalData.GetDialogModels());
            }

            return this;
        }

        /// <summary>
        /// Disposes whichever player is the current Instance and clears it; does nothing when none
        /// exists.
        /// </summary>
        public void DestroyPlayer()
        {
            if (Instance == null)
            {
                return;
            }

            Instance.Dispose();
            Instance = null;
        }

        protected override void CustomDispose()
        {
            if (Disposed == true) { return; }

            // The bundle name is read from the current Instance, which is this component when it
            // created the session.
            if (Instance != null)
            {
                AssetManager.UnloadBundle(Instance.ZoneBundleName);
            }
            if (View != null)
            {
                View.Dispose();
            }
            if (State != null)
            {
                State.Dispose();
            }
        }

        public void Awake()
        {
            if (OnAnyMatch3PlayerAwake != null)
            {
                OnAnyMatch3PlayerAwake(this);
            }
        }

        public void StartGame
        (
            bool previouslyBeaten,
            int previousStars,
            List<Match3Constants.Color> pregamePowerups,
            bool skipFinale
        )
        {
            startGameTimestamp = Time.time;

            State.StartGame(previouslyBeaten, previousStars, pregamePowerups, skipFinale);

            if (Match3Data.Global.IsHardBoard(State.Board.Model.GUID))
            {
                AudioController.PlayMusic(Match3Data.Global.AudioItemNames[Match3Data.Global.HardBackgroundMusic]);
            }
            else
            {
                AudioController.PlayMusic(Match3Data.Global.AudioItemNames[Match3Data.Global.BackgroundMusic]);
            }
        }

        /// <summary>
        /// Previous results and the board model are read before DestroyPlayer disposes the state.
        /// Difficulty is recomputed from the player model and the board's maximum loss streak,
        /// falling back to Normal when no player model is available.
        /// </summary>
        public void RestartGame(List<Match3Constants.Color> pregamePowerups, bool skipFinale)
        {
            var previouslyBeaten = Instance.State.PreviouslyBeaten;
            var previousStars = Instance.State.PreviousStars;
            var model = Instance.State.Model;
            var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
            var difficulty = playerModel == null ? Match3Constants.Difficulty.Normal : playerModel.GetDifficulty(model.GetMaxLossStreak());

            DestroyPlayer();
            CreatePlayer(model, difficulty);
            StartGame(previouslyBeaten, previousStars, pregamePowerups, skipFinale);
        }

        public void ApplyPreviousGameResults(Match3Constants.GameResults results)
        {
            // Only a Winner result counts as beaten when applied to the new state.
            var isWinner = results.Result == Match3Constants.GameResults.ResultType.Winner;
            State.TryApplyPreviousGameResults(isWinner, results.Stars);
        }

        public void FireOnExitEvent()
        {
            if (ExitEvent != null)
            {
                ExitEvent();
            }
        }

        public void OnPlayerQuit()
        {
            // The flag is set before OnGameOver so the results report Quit rather than the HUD's
            // outcome.
            _playerQuit = true;
            OnGameOver();
            FireOnExitEvent();
        }

        /// <summary>
        /// The end timestamp is always recorded, but results are built only when GameOverEvent has
        /// subscribers. Outcomes are checked in order: quit, HUD winner, out of shuffles as a Draw,
        /// and anything else as a loss.
        /// </summary>
        public void OnGameOver()
        {
            this.gameOverTimeStamp = Time.time;

            if (GameOverEvent != null)
            {
                var results = new Match3Constants.GameResults();

                if (_playerQuit == true)
                {
                    results.Result = Match3Constants.GameResults.ResultType.Quit;
                }
                else if (State.Board.Hud.State == HudState.PlayState.Winner)
                {
                    results.Result = Match3Constants.GameResults.ResultType.Winner;
                }
                else if (State.Board.Hud.State == HudState.PlayState.OutOfShuffles)
                {
                    results.Result = Match3Constants.GameResults.ResultType.Draw;
                }
                else
                {
                    results.Result = Match3Constants.GameResults.ResultType.Loser;
                }

                results.SlingshotBoostsUsed = State.TotalSlingshotBoost;
                results.ShuffleBoostsUsed = State.TotalShuffleBoost;

                if (State.Board.Hud != null)
                {
                    results.Score = State.Board.Hud.Score.Value;
                }

                results.Stars = State.Board.Hud.Stars.Value;
                results.CoinsFromBombs = State.CoinsFromBombs;
                results.CoinsFromStars = State.CoinsFromStars;

                results.PreviouslyBeaten = State.PreviouslyBeaten;
                results.SkipFinale = State.SkipFinale;

                results.BoardGuid = State.Board.Model.GUID;

                results.TotalTimePlayed = this.GetTotalTimePlayed();

                GameOverEvent(results);

                if (PlayerDataManager.Instance != null)
                {
                    var playerModel = PlayerDataManager.GetConcretePlayerModel<MiderelPlayerModel>();
                    MiderelAnalyticsHelper.LogLevelEnd(State.GetGoalsCompleted(), State.GetExtraMovesFromIncrementors(), State.TotalMovesMade, State.GetExtraMovesPurchased(), State.Model, playerModel, results);
                    // The found board index is logged plus one, so index 0 is reported as 1.
                    MiderelAppsFlyerManager.LogLevelEnd(GlobalGameDataManager.M3GlobalData.FindBoardIndex(results.BoardGuid) + 1, results.Stars);
                }
            }
        }

        public void OnExtraMovesPurchased(int extraMoves)
        {
            if (State != null)
            {
                State.OnExtraMovesPurchased(extraMoves);
            }
            if (View != null)
            {
                View.EnableOptionsButton();
            }
        }

        void Update()
        {
            // Nothing ticks until CreatePlayer has built a state.
            if (State == null)
            {
                // Early out.
                return;
            }

            State.SimulationUpdate(Time.deltaTime);
        }

        void OnDestroy()
        {
            Dispose();
        }

        /// <summary>
        /// Seconds between StartGame and the latest OnGameOver; a start at 12.5 and an end at 312.5
        /// give 300.
        /// </summary>
        public float GetTotalTimePlayed()
        {
            return gameOverTimeStamp - startGameTimestamp;
        }

        /// <summary>
        /// Explicit interface member that exposes this component's GameObject through IGamePlayer.
        /// </summary>
        GameObject IGamePlayer.gameObject
        {
            get { return gameObject; }
        }
    }
}
