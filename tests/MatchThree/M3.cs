using System.Collections.Generic;
using System.IO;
using Mitosis;
using Mitosis.MatchThreeGame;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tests.MatchThree
{
    // Test helper: the shipped M3Global data, and small boards written as rows of cell tokens and
    // read as BoardModel JSON. A token is a gem letter (R O Y G B P basic, H V X W horizontal,
    // vertical, radial and rainbow bombs, C crate, D dropper), '.' an empty container, '#' solid,
    // 'E' emitter, 'U' consumer; after a gem, 'i' ice, 'c' chain, 'b' box, 'd' dig (covered carpet
    // on a carpet board).
    public static class M3
    {
        public const float Step = 1f / 60f;

        static readonly Dictionary<char, string> GemNames = new Dictionary<char, string>
        {
            { 'R', "Red" }, { 'O', "Orange" }, { 'Y', "Yellow" }, { 'G', "Green" }, { 'B', "Blue" }, { 'P', "Purple" },
            { 'H', "HorzBomb" }, { 'V', "VertBomb" }, { 'X', "RadialBomb" }, { 'W', "RainbowBomb" }, { 'C', "Crate" }, { 'D', "Dropper" },
        };

        public static void Fresh()
        {
            Engine.Fresh();
            MitosisApp.Instance.gameObject.AddComponent<UIDialogManager>();
            RandomService.Inst.Initialize(null, 7);
            string json = File.ReadAllText(Path.Combine(Engine.RepoRoot, "Assets", "Bundles", "m3global", "M3Global.json"));
            Match3Data.Initialize(JsonConvert.DeserializeObject<Match3GlobalModel>(json));
        }

        // goals: "CollectGems:Red:3", "Carpet:Carpet:0", ...
        // extra: more BoardModel JSON fields, e.g. the board's widgets.
        public static BoardModel Board(string[] rows, int moves = 10, string[] goals = null, bool carpet = false, string extra = null)
        {
            var cells = new JArray();
            foreach (string row in rows)
            {
                var line = new JArray();
                foreach (string token in row.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
                {
                    line.Add(Cell(token));
                }
                cells.Add(line);
            }

            var goalList = new JArray();
            foreach (string goal in goals ?? new[] { "CollectGems:Purple:99" })
            {
                string[] parts = goal.Split(':');
                goalList.Add(new JObject { ["Type"] = parts[0], ["Name"] = parts[1], ["Amount"] = int.Parse(parts[2]) });
            }

            var weights = new JArray();
            foreach (string name in new[] { "Red", "Orange", "Yellow", "Green", "Blue", "Purple" })
            {
                weights.Add(new JObject { ["Name"] = name, ["Weights"] = new JArray(1f, 1f, 1f) });
            }

            var board = new JObject
            {
                ["GUID"] = "test-board",
                ["Rows"] = rows.Length,
                ["Columns"] = ((JArray)cells[0]).Count,
                ["Cells"] = cells,
                ["Moves"] = moves,
                ["Goals"] = goalList,
                ["GemWeights"] = weights,
                ["UseCarpet"] = carpet,
                ["MinMatchShuffle"] = new JArray(1, 1, 1),
                ["MaxMatchShuffle"] = new JArray(99, 99, 99),
            };
            if (extra != null) board.Merge(JObject.Parse(extra));
            return JsonConvert.DeserializeObject<BoardModel>(board.ToString());
        }

        static JObject Cell(string token)
        {
            var cell = new JObject();
            char kind = token[0];
            switch (kind)
            {
                case '.': cell["Name"] = "Container"; cell["Tag"] = 0; break;
                case '#': cell["Name"] = "Solid"; break;
                case 'E': cell["Name"] = "Emitter"; break;
                case 'U': cell["Name"] = "Consumer"; break;
                default:
                    cell["Name"] = "Container";
                    cell["Gem"] = new JArray("", GemNames[kind], "");
                    break;
            }
            foreach (char mark in token.Substring(1))
            {
                switch (mark)
                {
                    case 'i': cell["Ice"] = new JObject { ["Name"] = "Ice", ["HP"] = 1 }; break;
                    case 'c': cell["Chain"] = new JObject { ["Name"] = "Chain", ["HP"] = 1 }; break;
                    case 'b': cell["Box"] = new JObject { ["Name"] = "Box", ["HP"] = 2 }; break;
                    case 'd': cell["DigHP"] = 1; break;
                }
            }
            return cell;
        }

        // The level's state as Match3Player makes it, started headless.
        public static Match3State Start(BoardModel board)
        {
            var state = new Match3State(board, Match3Constants.Difficulty.Normal);
            state.StartGame(false, 0, null, false);
            Settle(state);
            return state;
        }

        // Runs frames, as Match3Player.Update does, until the state waits for the next move or
        // the game has ended.
        public static void Settle(Match3State state, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                state.SimulationUpdate(Step);
                StandInPlayer.Frame();
                if (state.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove && state.PendingPhase.Value == Match3State.PlayPhase.None
                    && state.Board.Phase == BoardState.StatePhase.Static && !state.Board.Hud.IsEndOfGame)
                {
                    return;
                }
                if (state.Phase.Value >= Match3State.PlayPhase.EndWin && state.Phase.Value <= Match3State.PlayPhase.EndLoseOutOfShuffles)
                {
                    return;
                }
            }
        }

        // A swap as MoveSelector plays it: the move is taken, the gems change places (a merge
        // does not), and the move completes.
        public static bool Swap(Match3State state, int row1, int col1, int row2, int col2)
        {
            CellCoord first = CellCoord.Create(row1, col1);
            CellCoord second = CellCoord.Create(row2, col2);
            if (!state.TryStartMove(first, second, false))
            {
                return false;
            }
            if (state.Move.Result.Type == Match3.MatchType.Merge)
            {
                state.OnCompleteMergeMove(second);
            }
            else
            {
                state.Board.SwapGems(row1, col1, row2, col2);
                state.OnCompleteMove();
            }
            return true;
        }

        public static bool DoubleTap(Match3State state, int row, int col)
        {
            CellCoord coord = CellCoord.Create(row, col);
            if (!state.TryStartMove(coord, coord, true))
            {
                return false;
            }
            state.OnCompleteMove();
            return true;
        }

        // The board as rows of gem names' first letters ('.' for no gem).
        public static string[] Gems(BoardState board)
        {
            var rows = new string[board.Rows];
            for (int r = 0; r < board.Rows; ++r)
            {
                var line = new System.Text.StringBuilder();
                for (int c = 0; c < board.Columns; ++c)
                {
                    GemElement gem = board.Cells[r, c].Gem;
                    line.Append(c == 0 ? "" : " ").Append(gem == null ? "." : Letter(gem.Name));
                }
                rows[r] = line.ToString();
            }
            return rows;
        }

        static string Letter(string name)
        {
            foreach (var pair in GemNames)
            {
                if (pair.Value == name) return pair.Key.ToString();
            }
            return "?";
        }
    }
}
