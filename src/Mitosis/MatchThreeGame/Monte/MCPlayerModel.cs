/*
 * Builds everything one simulated player needs from files. It reads the board JSON, honouring
 * $type hints, and wraps it in an MCState with the given difficulty and gem list. It then builds a
 * Strat over that state. The Strat is created last because it takes the finished State.
 */
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace Mitosis.MatchThreeGame.Monte
{
    public class MCPlayerModel
    {
        public MCPlayerModel(string boardFileName, string stratFilePath, Strat.StratLevel stratLevel, bool playUntilWin, GemList gemList, Match3Constants.Difficulty difficulty)
        {
            // Create Board
            string boardText = File.ReadAllText(boardFileName);

            GemList = gemList;

            ModelBoard = JsonConvert.DeserializeObject<BoardModel>(boardText, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
            State = new MCState(ModelBoard, difficulty, gemList);

            // Create Strat
            Strat = new Strat(stratFilePath, stratLevel, State, playUntilWin);
        }

        public BoardModel ModelBoard { get; private set; }

        public Strat Strat { get; private set; }

        public MCState State { get; private set; }

        public GemList GemList { get; private set; }
    }
}
