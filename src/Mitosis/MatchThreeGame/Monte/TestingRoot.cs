using System.Collections.Generic;
using UnityEngine;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// The scene object that sets up RegressionMain when it is started with no arguments.
    /// </summary>
    public class TestingRoot : MonoBehaviour
    {
        public List<string> RegressionFiles = new List<string>();
        public string fileInfoFile = "FileInfo.json";
        public bool PlayUntilWin;
        public int PlayUntilWinMaxMoves = 50;
        public Match3Constants.Difficulty Difficulty = Match3Constants.Difficulty.Normal;
    }
}
