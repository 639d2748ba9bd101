using System.Reflection;
using Game.Tests.MatchThree;
using Mitosis;
using Mitosis.MatchThreeGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Views
{
    // Test helper: a level as the game plays it. The app carries the managers the level reaches
    // (data, manifest, bundles, the player's data, dialogs, global data, weekend promo, store), the Match3 scene is
    // loaded, CreateBoardTask builds the player on the board and the game starts; frames then run
    // Match3Player.Update, the effects and the dialogs.
    public static class Level
    {
        public static Match3Player Start(BoardModel board)
        {
            Engine.Fresh();
            RandomService.Inst.Initialize(null, 7);
            MitosisApp.Instance.gameFactory = new Match3GamePlayerFactory();
            GameObject app = Engine.DataAndAssets();
            app.AddComponent<SignalFoxManager>();
            app.AddComponent<MiderelPlayerDataManager>();
            GlobalGameDataManager.LoadCommonGlobalData();
            PlayerDataManager.Initialize();
            app.AddComponent<UIDialogManager>();
            AssetManager.LoadBundle("commondialogs");
            AssetManager.LoadBundle("match3");
            UIDialogManager.Initialize();
            app.AddComponent<GlobalGameDataManager>();
            GlobalGameDataManager.LoadMatch3GlobalData();
            // The meta game's data, whose dialogs the level unloads, as the launch loads it.
            GlobalGameDataManager.LoadMetaGlobalData();
            app.AddComponent<WeekendPromoManager>();
            WeekendPromoManager.Initialize();
            app.AddComponent<MiderelStoreManager>();
            // The store's products are the store's data, not under test here: the lose dialog offers
            // no continue. The game only fills them from the shipped products (StoreManager.Initialize),
            // so the empty set goes in by reflection past the protected setter.
            typeof(StoreManager).GetProperty("Products").SetValue(null, new System.Collections.Generic.Dictionary<string, StoreProductModel>());
            app.AddComponent<SimpleTouchManager>();

            var task = new CreateBoardTask("Create Board", board);
            SceneManager.LoadScene("Match3", LoadSceneMode.Additive);
            task.Start();
            Assert.True(StandInPlayer.RunUntil(() => task.Status == TaskUtil.Status.Finished, 60));
            Match3Player player = Match3Player.Instance;
            player.StartGame(false, 0, null, false);
            Settle(player);
            return player;
        }

        // Runs frames until the level waits for a move with every effect finished, or shows its
        // end.
        public static void Settle(Match3Player player, int maxFrames = 1200)
        {
            bool settled = StandInPlayer.RunUntil(() =>
            {
                Match3State state = player.State;
                return state.Phase.Value >= Match3State.PlayPhase.EndWin
                    || (state.Phase.Value == Match3State.PlayPhase.WaitingForStaticMove && state.PendingPhase.Value == Match3State.PlayPhase.None
                        && state.Board.Phase == BoardState.StatePhase.Static && player.View.Effects.CheckVisualsComplete() && !Selector(player).IsLocked && !Selector(player).IsSwapInProgress);
            }, maxFrames);
            Assert.True(settled, "the level did not settle: " + player.State.Phase.Value);
        }

        // A swipe from the first cell's centre to the second's, typed as host's "drag x1 y1 x2 y2" (screen
        // pixels through the board's 2D camera), over its three frames: press, move, release.
        public static void Swap(Match3Player player, int row1, int col1, int row2, int col2)
        {
            Vector3 from = OnScreen(player, row1, col1), to = OnScreen(player, row2, col2);
            Program.Typed(System.FormattableString.Invariant($"drag {from.x} {from.y} {to.x} {to.y}"));
            StandInPlayer.RunFrames(3);
        }

        public static Vector3 OnScreen(Match3Player player, int row, int col)
        {
            return player.View.Camera2D.WorldToScreenPoint(player.View.Board.GemLayerView.Anchors[row, col].transform.position);
        }

        // The view keeps its move selector private; the tests read it by reflection only to know whether it
        // waits for a touch (locked, swapping).
        public static MoveSelector Selector(Match3Player player)
        {
            return (MoveSelector)typeof(Match3View).GetField("_moveSelector", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player.View);
        }

        public static BoardModel Board(string[] rows, int moves, string[] goals, bool carpet = false)
        {
            return M3.Board(rows, moves, goals, carpet, "{\"Visuals\": {}, \"BronzeScore\": 10, \"SilverScore\": 20, \"GoldScore\": 30}");
        }

        // Presses the active button of that name in the dialog shown under that key.
        public static void Press(string dialogKey, string button)
        {
            OverlayUIDialog dialog = UIDialogManager.GetLoadedDialog(dialogKey);
            Assert.True(dialog.IsDialogShowing(), dialogKey + " is not showing");
            foreach (UnityEngine.UI.Button b in dialog.GetComponentsInChildren<UnityEngine.UI.Button>())
            {
                if (b.name == button)
                {
                    b.onClick.Invoke();
                    return;
                }
            }
            Assert.Fail("no button " + button);
        }

        // Every gem on the board has its view under its cell's anchor.
        public static void AssertViewsFollowTheBoard(Match3Player player)
        {
            BoardState board = player.State.Board;
            GemLayerView layer = player.View.Board.GemLayerView;
            for (int row = 0; row < board.Rows; row++)
            {
                for (int col = 0; col < board.Columns; col++)
                {
                    GemElement gem = board.Cells[row, col].Gem;
                    if (gem != null)
                    {
                        Assert.Same(layer.Anchors[row, col].transform, layer.GemsByRuid[gem.Ruid].transform.parent);
                    }
                }
            }
        }
    }
}
