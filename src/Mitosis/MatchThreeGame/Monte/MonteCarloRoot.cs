using UnityEngine;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// The scene object that sets up SingleLevelMain when it is started with no arguments: the
    /// mode to run, the board (BoardFolder's Export/Level.json under the boards path), the strat
    /// folder and level, the number of games and the FileInfo file.
    /// </summary>
    public class MonteCarloRoot : MonoBehaviour
    {
        public enum Mode
        {
            simulate,
            fall,
            findMoves,
            checkDynamicMatches,
            playMove,
        }

        public Mode mode = Mode.simulate;
        public string BoardFolder;
        public string Level;
        public string StratFolder;
        public Strat.StratLevel StratLevel = Strat.StratLevel.Expert;
        public int NumSims = 100;
        public bool PlayUntilWin;
        public int PlayUntilWinMaxMoves = 50;
        public string fileInfoFile = "FileInfo.json";
        public bool DebugMode;
        public Match3Constants.Difficulty Difficulty = Match3Constants.Difficulty.Normal;
    }
}
