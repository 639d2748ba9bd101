/*
 * Serializable data models for boards, gems, cells, blockers, relics, rules, goals and widgets,
 * filled from JSON by Newtonsoft, with enum fields written as their names through
 * StringEnumConverter. BoardModel is the root: it holds a 2D grid of CellContentModel with
 * per-cell name strings, three-entry per-difficulty arrays, and weight lists. Element models
 * derive from BaseElementModel, whose constructor calls the virtual Clear so each subclass's reset
 * values replace its field initializers. GoalModel.GetIconName reads Match3Data.Gems, so that data
 * must be initialized before gem goal icons are asked for.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;


namespace Mitosis.MatchThreeGame
{
    /// <summary>
    /// A special class just to contain blocker info that is stored in the cell.
    /// </summary>
    [Serializable]
    public class BlockerInstanceModel
    {
        /// <summary>
        /// Name identifies the blocker and HP its remaining hit points; a fresh instance starts
        /// unnamed with 1 HP.
        /// </summary>
        public string Name = Match3.NOT_NAMED;
        public int HP = 1;
    }

    /// <summary>
    /// Data for each cell in a board, including the color of the gem and any flags.
    /// </summary>
    [Serializable]
    public class CellContentModel
    {
        public string Name = Match3.NOT_NAMED;
        
        public int Tag = 1;
        public bool EmitDroppers = true;
        /// <summary>
        /// Three gem name slots, each empty until set; the copy constructor reads exactly these
        /// three indices.
        /// </summary>
        public string[] Gem = new string[3] { string.Empty, string.Empty, string.Empty };
        public int DigHP = 0;

        public BlockerInstanceModel Ice = null;
        public BlockerInstanceModel Chain = null;
        public BlockerInstanceModel Box = null;

        public CellContentModel()
        {
        }

        /// <summary>
        /// Gem entries go into this instance's own array, but Ice, Chain and Box are copied as
        /// references, so a clone and its source share the same BlockerInstanceModel objects and an
        /// HP change on one shows in both. clone.Gem must hold at least three entries.
        /// </summary>
        public CellContentModel(CellContentModel clone)
        {
            Name = clone.Name;
            Tag = clone.Tag;
            Gem[0] = clone.Gem[0];
            Gem[1] = clone.Gem[1];
            Gem[2] = clone.Gem[2];
            DigHP = clone.DigHP;
            Ice = clone.Ice;
            Chain = clone.Chain;
            Box = clone.Box;
            EmitDroppers = clone.EmitDroppers;
        }
    };

    /// <summary>
    /// Root model for one board as read from JSON; the IBoardModel getters return its fields
    /// unchanged.
    /// </summary>
    [Serializable]
    public class BoardModel : IBoardModel
    {
        public string GUID = string.Empty;
        public string Name = null;
        /// <summary>
        /// Rows and Columns stay -1, and Cells null, unless the JSON supplies them.
        /// </summary>
        public int Columns = -1;
        public int Rows = -1;
        public CellContentModel[,] Cells = null;
        public bool UseDifficulty = false;
        public bool UseCarpet = false;
        public bool ContainsRelics = false;
        public int MaxLossStreak = 1;
        /// <summary>
        /// Each of these four arrays has three entries, the same length as
        /// WeightedGemModel.Weights, which is indexed by difficulty.
        /// </summary>
        public int[] MinMatchInitial = new int[] { 2, 2, 1 };
        public int[] MaxMatchInitial = new int[] { 4, 3, 2 };
        public int[] MinMatchShuffle = new int[] { 2, 2, 1 };
        public int[] MaxMatchShuffle = new int[] { 4, 3, 2 };
        public List<string> Relics = new List<string>();
        public List<List<PlacementModel>> RelicSet = new List<List<PlacementModel>>();
        public string RelicGoalIcon = "RelicRelics";
        /// <summary>
        /// Unlike the weight lists after it, this one stays null unless the JSON sets it.
        /// </summary>
        public List<WeightedGemModel> GemWeights = null;
        public List<WeightedGemModel> RandomGemWeights = new List<WeightedGemModel>();
        public List<WeightedGemModel> SpecialGemWeights = new List<WeightedGemModel>();
        public List<WeightedGemModel> FinaleGemWeights = new List<WeightedGemModel>();
        public List<WeightedGemModel> MonetizedGemWeights = new List<WeightedGemModel>();
        public BoardVisualsModel Visuals = null;
        public bool UsesTimer = false;
        public int Moves = 20;
        public int TimeSeconds  = 90;
        public bool SkipFinale = false;
        public int BronzeScore = 1000;
        public int SilverScore = 3000;
        public int GoldScore = 4000;
        public int MaxDroppers = 3;
        /// <summary>
        /// Stays null unless set; GetGoals reads Goals.Count and so throws on a board without
        /// goals.
        /// </summary>
        public List<GoalModel> Goals = null;
        public List<WidgetInstanceModel> Widgets = new List<WidgetInstanceModel>();
        public string GroundName = "DefaultGround";
        public string CarpetName = "DefaultCarpet";
        public string FrameDir = "Border";
        public int Zone = 1;
        public string Background = "DefaultBackground";
        public string DefaultIce = string.Empty;
        public string DefaultChain = string.Empty;
        public string DefaultBox = string.Empty;
        public string FTUEStep = string.Empty;
        public string FTUEDialogKey = string.Empty;
        /// <summary>
        /// The 3 is only an initial capacity; the list starts with no items.
        /// </summary>
        public List<string> SpecialEmitterIcons = new List<string>(3);

        public string GetGUID()
        {
            return GUID;
        }

        public bool GetUsesTimer()
        {
            return UsesTimer;
        }

        public bool GetSkipFinale()
        {
            return SkipFinale;
        }

        public int GetMoves()
        {
            return Moves;
        }

        public int GetTimeSeconds()
        {
            return TimeSeconds;
        }
        /// <summary>
        /// Builds a new List&lt;IGoalModel&gt; because a List&lt;GoalModel&gt; cannot be returned
        /// as List&lt;IGoalModel&gt;. Adding to or removing from the result leaves Goals unchanged,
        /// though the GoalModel objects themselves are shared.
        /// </summary>
        public List<IGoalModel> GetGoals()
        {
            List<IGoalModel> goals = new List<IGoalModel>();

            for(int i = 0; i < Goals.Count; i++)
            {
                goals.Add(Goals[i]);
            }
            return goals;
        }

        public int GetMaxLossStreak()
        {
            return MaxLossStreak;
        }
    } // BoardModel

    [Serializable]
    public class BoardVisualsModel
    {
        public float OffsetX = 0f;
        public float OffsetY = 0f;
        public bool UseScale = false;
        public float Scale = 1f;
    }
    /// <summary>
    /// Data representing each opaque element in a cell.  These are the fill components of a cell, including
    /// gems must always have a cell.
    /// </summary>
    [Serializable]
    public abstract class BaseElementModel
    {
        public string Name = Match3.NOT_NAMED;
        public string Asset = Match3.NOT_NAMED;

        /// <summary>
        /// C# runs field initializers before this constructor, so the derived Clear called here
        /// overwrites them: a new CellModel ends with Icon "Container" rather than its empty
        /// initializer. Newtonsoft sets JSON values after construction, so values present in the
        /// JSON still take effect.
        /// </summary>
        public BaseElementModel()
        {
            Clear();
        }

        virtual public void Clear()
        {
            Name = Match3.NOT_NAMED;
            Asset = Match3.NOT_NAMED;
        }
    }

    [Serializable]
    public class BlockerModel : BaseElementModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.BlockerType Type = Match3.BlockerType.Ice;
        public string Icon = string.Empty;
        public string BlockerImage = string.Empty;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.MobilityModifier Mobility = Match3.MobilityModifier.NoChange;

        public List<string> Properties = new List<string>();

        public int MaxHP = 1;

        /// <summary>
        /// Resets only Name, Asset, Type and MaxHP; Icon, BlockerImage, Mobility and Properties
        /// keep whatever they hold.
        /// </summary>
        override public void Clear()
        {
            base.Clear();
            Type = Match3.BlockerType.Ice;

            MaxHP = 1;
        }
    }

    [Serializable]
    public class CellModel : BaseElementModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.CellType Type { get; set; }
        public string Icon = string.Empty;

        /// <summary>
        /// This has literally become the color of things, no one has time to fix it
        /// </summary>
        public List<string> Color = new List<string>();

        public List<string> Properties = new List<string>();

        public CellModel()
        {
        }

        /// <summary>
        /// Besides the base names, sets Icon to the text "Container" and swaps in new empty Color
        /// and Properties lists, so any list objects held elsewhere keep their old items.
        /// </summary>
        override public void Clear()
        {
            base.Clear();
            Icon = Match3.CellType.Container.ToString();
            Type = Match3.CellType.Container;
            
            Color = new List<string>();
            Properties = new List<string>();
        }
    }

    [Serializable]
    public class DigModel : BaseElementModel
    {
    }

    [Serializable]
    public class GemModel : BaseElementModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3Constants.Color Color = Match3Constants.Color.Blue;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3Constants.GemEffect Effect = Match3Constants.GemEffect.None;
        public string HudGemAsset = Match3.NOT_NAMED;

        public string GuiName = string.Empty;
        public string GuiNamePlural = string.Empty;
        public string Icon = string.Empty;
        public string GoalImage = string.Empty;
        public int Points = 10;
        public List<string> Properties = new List<string>();

        /// <summary>
        /// Leaves HudGemAsset, GuiName, GuiNamePlural, GoalImage and Points untouched.
        /// </summary>
        override public void Clear()
        {
            base.Clear();
            Icon = string.Empty;
            Effect = Match3Constants.GemEffect.None;
            Color = Match3Constants.Color.Blue;
            Properties = new List<string>();
        }
    }

    [Serializable]
    public class WeightedGemModel
    {
        public string Name = Match3.NOT_NAMED;
        /// <summary>
        /// One weight per difficulty, read by GetWeight with the difficulty as index.
        /// </summary>
        public float[] Weights = new float[]{ 1f, 1f, 1f };

        public static WeightedGemModel Create(string name)
        {
            return new WeightedGemModel() { Name = name };
        }

        /// <summary>
        /// Casts the difficulty to int and indexes Weights directly, so a difficulty whose integer
        /// lies outside the array (0 to 2 for the default) throws IndexOutOfRangeException.
        /// </summary>
        public float GetWeight(Match3Constants.Difficulty difficulty = Match3Constants.Difficulty.Normal)
        {
            return Weights[(int)difficulty];
        }
    }

    [Serializable]
    public class RelicModel : BaseElementModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public RelicSize Size = RelicSize._1x2;
        public string GuiName = string.Empty;
        public string GuiNamePlural = string.Empty;

        override public void Clear()
        {
            base.Clear();
            Size = RelicSize._1x2;
        }

        /// <summary>
        /// Names start with an underscore because C# identifiers cannot begin with a digit;
        /// StringEnumConverter writes them with the underscore.
        /// </summary>
        public enum RelicSize
        {
            _1x1,
            _1x2,
            _2x3,
            _2x4,
            _3x4,
            _3x6,
            _4x8
        };
    }

    [Serializable]
    public class WidgetInstanceModel
    {
        public string Name = null;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.WidgetEffect Effect = Match3.WidgetEffect.SpawnGems;
        public bool TriggerOnce = false;
        public int Points = 0;
        public bool AllowNonTargets = false;
        public bool InfoFlipVert = false;
        public bool InfoFlipHor = false;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.DestroyVisualEffect DestroyEffect = Match3.DestroyVisualEffect.Match;

        /// <summary>
        /// Only Offset uses Vector3Converter; the other Vector3 fields below are serialized without
        /// it.
        /// </summary>
        [JsonConverter(typeof(Vector3Converter))]
        public Vector3 Offset = Vector3.zero;
        public float Scale = 1f;
        public float GemScale = 1f;

        /// <summary>
        /// Each widget gets its own GoalModel, which defaults to collecting 10 Red gems.
        /// </summary>
        public GoalModel Goal = new GoalModel();

        public Vector3 CharScale = Vector3.one;
        public Vector3 CharRotation = Vector3.zero;
        public Vector3 MeterOffset = Vector3.zero;
        public Vector3 MeterScale = Vector3.one;
        public float MeterLerpTime = 0.5f;
        public float MeterFullRotation = -270f;
        public Vector3 InfoOffset = Vector3.zero;

        public int Amount = 1;
        public string SpawnGemName = string.Empty;
        public string TargetGemName = string.Empty;
        public string SpawnBlockerName = string.Empty;
        public bool AllowCollect = true;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.BlockerType Blocker = Match3.BlockerType.Chain;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.SpawnVisualEffect SpawnEffect = Match3.SpawnVisualEffect.Widget;

        public WeightedBombModel WeightedBombs = new WeightedBombModel();
    }

    [Serializable]
    public class WeightedBombModel
    {
        public enum BombType
        {
            HorzBomb,
            VertBomb,
            RadialBomb,
            RainbowBomb
        }

        /// <summary>
        /// Indexed by BombType order: HorzBomb 40, VertBomb 40, RadialBomb 20, RainbowBomb 0.
        /// </summary>
        public float[] Weights = new float[]{ 40f, 40f, 20f, 0f };

        public static WeightedBombModel Create()
        {
            return new WeightedBombModel();
        }

        /// <summary>
        /// Same direct-index rule as WeightedGemModel.GetWeight, so Weights needs an entry for each
        /// of the four BombType values.
        /// </summary>
        public float GetWeight(BombType type)
        {
            return Weights[(int)type];
        }

        /// <summary>
        /// Maps the four bomb colors to their BombType; any other color, such as Red, falls back to
        /// HorzBomb.
        /// </summary>
        public static BombType ToBombType(Match3Constants.Color color)
        {
            switch (color)
            {
                case Match3Constants.Color.HorzBomb: return BombType.HorzBomb;
                case Match3Constants.Color.VertBomb: return BombType.VertBomb;
                case Match3Constants.Color.RadialBomb: return BombType.RadialBomb;
                case Match3Constants.Color.RainbowBomb: return BombType.RainbowBomb;
                default: return BombType.HorzBomb;
            }
        }

        /// <summary>
        /// Inverse of ToBombType for all four BombType values, so converting a bomb color there and
        /// back returns the same color.
        /// </summary>
        public static Match3Constants.Color ToColorType(BombType bombType)
        {
            switch (bombType)
            {
                case BombType.HorzBomb: return Match3Constants.Color.HorzBomb;
                case BombType.VertBomb: return Match3Constants.Color.VertBomb;
                case BombType.RadialBomb: return Match3Constants.Color.RadialBomb;
                case BombType.RainbowBomb: return Match3Constants.Color.RainbowBomb;
                default: return Match3Constants.Color.HorzBomb;
            }
        }
    }

    [Serializable]
    public class GoalModel : IGoalModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3Constants.GoalType Type = Match3Constants.GoalType.CollectGems;
        /// <summary>
        /// Defaults describe a goal of collecting 10 Red gems.
        /// </summary>
        public string Name = "Red";
        public int Amount = 10;

        public bool UseDefaultIcon = true;
        public string IconName = string.Empty;

        public Match3Constants.GoalType GetGoalType()
        {
            return Type;
        }

        public string GetGoalName()
        {
            return Name;
        }
        
        public int GetGoalAmount()
        {
            return Amount;
        }
        
        /// <summary>
        /// With UseDefaultIcon false, IconName is returned as is, even when empty. Otherwise the
        /// goal type picks the icon: gem goals look up Match3Data.Gems by Name, so Name must match
        /// a loaded gem, and the default "Red" needs a Red entry. Relic goals use
        /// board.RelicGoalIcon. Carpet goals append "Icon" to board.CarpetName, giving
        /// "DefaultCarpetIcon" by default. Other types get "MissingIcon". board is read only in the
        /// relic and carpet cases.
        /// </summary>
        public string GetIconName(BoardModel board)
        {
            if(UseDefaultIcon == false)
            {
                return IconName;
            }
            else
            {
                switch(Type)
                {
                case Match3Constants.GoalType.CollectGems: 
                    case Match3Constants.GoalType.DropGems:
                    case Match3Constants.GoalType.DestroyGems: 
                        return Match3Data.Gems[Name].Model.GoalImage;
                    case Match3Constants.GoalType.CollectRelics:
                        return board.RelicGoalIcon;
                    case Match3Constants.GoalType.Carpet:
                        return board.CarpetName + "Icon";
                    default:
                        return "MissingIcon";
                }
            }
        }
    }

    [Serializable]
    public class PlacementModel
    {
        public int Row = 0;
        public int Col = 0;
        public Match3.Rotation Rot = Match3.Rotation.None;

        public static PlacementModel Create(int row, int col, Match3.Rotation rotation = Match3.Rotation.None)
        {
            return new PlacementModel() { Row = row, Col = col, Rot = rotation };
        }

        /// <summary>
        /// Copies field by field into a new PlacementModel; a null source throws
        /// NullReferenceException.
        /// </summary>
        public static PlacementModel Clone(PlacementModel source)
        {
            return new PlacementModel() { Row = source.Row, Col = source.Col, Rot = source.Rot };
        }
    }

    [Serializable]
    public class RuleModel : BaseElementModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.RulePattern Pattern = Match3.RulePattern.Linear3;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3.RuleEffect Effect = Match3.RuleEffect.Clear;
        public List<string> Color = new List<string>();
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3Constants.Color Merge1 = Match3Constants.Color.RainbowBomb;
        [JsonConverter(typeof(StringEnumConverter))]
        public Match3Constants.Color Merge2 = Match3Constants.Color.RainbowBomb;
        public int PointMultiplier = 1;
        public string SpawnName = Match3.NOT_NAMED;
        public string SpawnName2 = Match3.NOT_NAMED;

        /// <summary>
        /// True only for the three Spawn effects; Clear, DetonateBomb and DetonateMerged give
        /// false.
        /// </summary>
        public bool IsSpawner
        {
            get
            {
                return (
                    (Effect == Match3.RuleEffect.SpawnLinearBomb) ||
                    (Effect == Match3.RuleEffect.SpawnRadialBomb) || 
                    (Effect == Match3.RuleEffect.SpawnRainbowBomb));
            }
        }

        /// <summary>
        /// Unlike SpawnName, this leaves Merge1, Merge2, PointMultiplier and SpawnName2 as they
        /// were.
        /// </summary>
        override public void Clear()
        {
            base.Clear();
            Color = new List<string>();
            Pattern = Match3.RulePattern.Linear3;
            Effect = Match3.RuleEffect.Clear;
            SpawnName = Match3.NOT_NAMED;
        }
    }

    /// <summary>
    /// ProgressThreshold has MAX_STAGES entries, one more than the default ProgressStageCount of 4.
    /// </summary>
    public class WidgetModel : BaseElementModel
    {
        public const int MAX_STAGES = 5;

        public bool HasIntro = false;
        public bool UseProgressionVisuals = false;
        public int ProgressStageCount = 4;
        public float[] ProgressThreshold = new float[] { 0.2f, 0.4f, 0.6f, 0.8f, 9.99f };
    }
}
