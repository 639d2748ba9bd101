namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// The simulated player: plays games of its model's level, one move a call, choosing among
    /// the moves the board's evaluator finds by its strat and playing them through the board
    /// model, without views. Until the first Reset its game is the model's own state; each Reset
    /// starts a new game on a board built afresh from the level.
    /// </summary>
    public class Player : DisposableObject
    {
        public Player(MCPlayerModel playerModel)
        {
            PlayerModel = playerModel;
            CurrState = playerModel.State;
        }

        public MCPlayerModel PlayerModel { get; private set; }
        public MCState CurrState { get; private set; }

        public double SkillPercentile { get { return PlayerModel.Strat.SkillPercentile; } }
        public int MaxDepth { get { return PlayerModel.Strat.Depth; } }
        public double SkillNoise { get { return PlayerModel.Strat.SkillNoise; } }

        public bool IsEndOfGame { get { return CurrState.Board.Hud.IsEndOfGame; } }
        public bool Won { get { return CurrState.Board.Hud.Won; } }
        public bool Lost { get { return CurrState.Board.Hud.Lost; } }

        public void Reset()
        {
            DisposeGame();
            CurrState = new MCState(PlayerModel.ModelBoard, PlayerModel.State.Board.Difficulty, PlayerModel.GemList);
        }

        /// <summary>
        /// Plays the strat's choice among the board's moves. False when the game cannot go on:
        /// no move is left after shuffling (the HUD is then out of shuffles), or the board does
        /// not come to rest.
        /// </summary>
        public bool PlayMove()
        {
            if (!CurrState.FindMoves())
            {
                return false;
            }
            return CurrState.PlayMove(PlayerModel.Strat.ChooseMove(CurrState));
        }

        public void doFinale()
        {
            CurrState.PlayFinale();
        }

        protected override void CustomDispose()
        {
            DisposeGame();
            CurrState = null;
        }

        private void DisposeGame()
        {
            if (CurrState != PlayerModel.State)
            {
                CurrState.Dispose();
            }
        }
    }
}
