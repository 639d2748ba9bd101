using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// Where a simulation run finds its data and writes its logs, read from the FileInfo JSON in
    /// the folder beside Application.dataPath: BoardsPath and M3GlobalPath are relative to
    /// dataPath, SimPath (strats) and the logs to that folder, RegressionFolder to SimPath.
    /// Initializing opens the results and game logs afresh.
    /// </summary>
    public class FileInfo
    {
        private static FileInfo _inst;

        public static FileInfo Inst
        {
            get { if (_inst == null) { _inst = new FileInfo(); } return _inst; }
        }

        public string BoardsPath { get; private set; }
        public string SimPath { get; private set; }
        public string RegressionFolder { get; private set; }
        public string M3GlobalPath { get; private set; }
        public int ResultsLogHandle { get; private set; }
        public int GameLogHandle { get; private set; }

        public void Initialize(JObject fileInfo, string dir)
        {
            string root = Path.Combine(Application.dataPath, "..", dir);
            BoardsPath = (string)fileInfo["BoardsPath"];
            SimPath = Path.Combine(root, (string)fileInfo["SimPath"]);
            RegressionFolder = (string)fileInfo["RegressionFolder"];
            M3GlobalPath = (string)fileInfo["M3GlobalPath"];
            ResultsLogHandle = Logger.Inst.Open(Path.Combine(root, (string)fileInfo["ResultsLog"]));
            GameLogHandle = Logger.Inst.Open(Path.Combine(root, (string)fileInfo["GameLog"]));
        }
    }
}
