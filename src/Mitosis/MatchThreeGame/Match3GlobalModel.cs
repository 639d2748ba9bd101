using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// The match-three global data (the M3Global asset): the element and rule tables that
    /// Match3Data.Initialize indexes, the simulation and presentation tuning values, the playable
    /// board list and the coin and power-up settings.
    /// </summary>
    [Serializable]
    public class Match3GlobalModel : IGameGlobalModel
    {
        /// <SUMMARY>
        /// Element and rule tables
        /// </SUMMARY>
        public List<CellModel> Cells = new List<CellModel>();
        public List<GemModel> Gems = new List<GemModel>();
        public List<BlockerModel> Blockers = new List<BlockerModel>();
        public List<DigModel> Digs = new List<DigModel>();
        public List<RelicModel> Relics = new List<RelicModel>();
        public List<WidgetModel> Widgets = new List<WidgetModel>();
        public List<RuleModel> Rules = new List<RuleModel>();

        /// <SUMMARY>
        /// Simulation: falling in cells per second, matching delays in seconds
        /// </SUMMARY>
        public float DropVelocity = 6f;
        public float DropAccel = 30f;
        public float MaxVelocity = 16f;
        public float DynamicCheckDelay = 0.05f;
        public bool UseMixedFalling = false;

        /// <SUMMARY>
        /// Bomb and effect timing, in seconds
        /// </SUMMARY>
        public float BombPropogation = 0.05f;
        public float RainbowBombSpacing = 0.1f;
        public float BlastWaveUnblockTime = 0.1f;
        public float CarpetAwardDelay = 0.25f;

        /// <SUMMARY>
        /// Shuffle timing, in seconds
        /// </SUMMARY>
        public float ShuffleInDelay = 0.5f;
        public float ShuffleOutDelay = 0.5f;
        public float ShuffleRandomDelay = 0.25f;

        /// <SUMMARY>
        /// Input and hints
        /// </SUMMARY>
        public float SwapThreshold1 = 0.4f;
        public float SwapThreshold2 = 0.3f;
        public float TimeBetweenHints = 5f;

        /// <SUMMARY>
        /// Collection flights, in units per second, and their arc
        /// </SUMMARY>
        public float CollectionVelocity = 12f;
        public float ConsumeVelocity = 12f;
        public float WidgetCollectVelocity = 12f;
        public float WidgetSpawnVelocity = 12f;
        public float CoinVelocity = 12f;
        public float ExtraMovesVelocity = 12f;
        public float FinaleBombVelocity = 12f;
        [JsonConverter(typeof(StringEnumConverter))]
        public EasingUtil.Type CollectEasing = EasingUtil.Type.InOutQuad;
        public float PerUnitCollectArcZ = 0.5f;
        public float MinCollectArcZ = 1f;
        public float MaxCollectArcZ = 4f;

        /// <SUMMARY>
        /// HUD, camera and layout
        /// </SUMMARY>
        public float HudCoinScale = 0.01f;
        public float HudGemScale = 0.01f;
        public float HudLeftMarginPercent = 0.02f;
        public float HudWidthPercent = 0.25f;
        public float MinBoardScale = 0.8f;
        public float MaxBoardScale = 1f;
        public CameraUtil.DesignParameters CameraParams = new CameraUtil.DesignParameters();
        public float ScrimTransitionTime = 0.25f;
        [JsonConverter(typeof(JsonColorConverter))]
        public Color ScrimColor = new Color(0f, 0f, 0f, 0.6f);

        /// <SUMMARY>
        /// Debug overlays on the dig layer
        /// </SUMMARY>
        public bool ShowLocks = false;
        public bool ShowConnectivity = false;

        /// <SUMMARY>
        /// Audio: each *SFX or *Music value is a key of AudioItemNames, which gives the audio item
        /// to play
        /// </SUMMARY>
        public Dictionary<string, string> AudioItemNames = new Dictionary<string, string>();
        public string MatchSFX = "Match";
        public string CollectSFX = "Collect";
        public string DropSFX = "Drop";
        public string SwapSFX = "Swap";
        public string BackgroundMusic = "BackgroundMusic";
        public string HardBackgroundMusic = "HardBackgroundMusic";

        /// <SUMMARY>
        /// Coins paid at the end of a won level
        /// </SUMMARY>
        public int BronzeStarCoins = 0;
        public int SilverStarCoins = 0;
        public int GoldStarCoins = 0;
        public float HardLevelStarCoinMultiplier = 1f;
        public float HardLevelBombCoinMultiplier = 1f;

        /// <SUMMARY>
        /// Boards, in play order, by GUID
        /// </SUMMARY>
        public List<string> PlayableBoards = new List<string>();
        public Dictionary<string, BoardInfo> BoardInfos = new Dictionary<string, BoardInfo>();
        public List<string> HardBoards = new List<string>();
        public List<UIDialogModel> DialogModels = new List<UIDialogModel>();

        /// <SUMMARY>
        /// Power-up suggestion on the lose dialog
        /// </SUMMARY>
        public int PowerupSuggestionLossStreak = 3;
        public List<PowerupSuggestionModel> PowerupSuggestions = new List<PowerupSuggestionModel>();

        /// <SUMMARY>
        /// Public methods
        /// </SUMMARY>
        public Color GetScrimColor()
        {
            return ScrimColor;
        }

        public List<UIDialogModel> GetDialogModels()
        {
            return DialogModels;
        }

        public List<string> GetPlayableBoards()
        {
            return PlayableBoards;
        }

        /// <summary>
        /// An index outside the list gives an empty GUID.
        /// </summary>
        public string FindPlayableBoardGuid(int index)
        {
            if (index < 0 || index >= PlayableBoards.Count)
            {
                return string.Empty;
            }

            return PlayableBoards[index];
        }

        /// <summary>
        /// The board after the given one; an unknown GUID gives the first board and the last board
        /// gives itself.
        /// </summary>
        public string FindNextPlayableBoardGuid(string argPreviousGUID)
        {
            int index = Mathf.Min(FindBoardIndex(argPreviousGUID) + 1, PlayableBoards.Count - 1);
            return FindPlayableBoardGuid(index);
        }

        /// <summary>
        /// -1 when the board is not playable.
        /// </summary>
        public int FindBoardIndex(string argBoardGUID)
        {
            return PlayableBoards.IndexOf(argBoardGUID);
        }

        public BoardInfo FindBoardInfo(string GUID)
        {
            BoardInfo info = null;
            BoardInfos.TryGetValue(GUID, out info);
            return info;
        }

        public bool IsHardBoard(string GUID)
        {
            return HardBoards.Contains(GUID);
        }

        public bool ShouldSuggestPowerup(int lossStreak)
        {
            return PowerupSuggestions.Count > 0 && lossStreak >= PowerupSuggestionLossStreak;
        }

        public PowerupSuggestionModel GetSuggestedPowerup()
        {
            return PowerupSuggestions[UnityEngine.Random.Range(0, PowerupSuggestions.Count)];
        }
    }
}
