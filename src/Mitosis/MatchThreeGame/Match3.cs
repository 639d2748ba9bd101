/*
 * Shared constants and helpers for the match-three game: a sentinel name for unnamed assets, z
 * depths that layer gems, frames, blockers and relics, the enums that board JSON and rules are
 * keyed by, and flag enums paired with lazily built EnumFlagListHelper converters. The effect
 * tests compare Match3Constants.GemEffect values by range, so they hold only while that enum keeps
 * its declaration order. The direction helpers treat a smaller row index as up and a smaller
 * column index as left.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

using System;

namespace Mitosis.MatchThreeGame
{
    #region Match3 Helper Classes

    public static class Match3
    {
        /// <summary>
        /// Used as the "null" for stuff like gem asset names
        /// e.g. empty gem to spawn for dropper cells 
        /// </summary>
        public const string NOT_NAMED = "NotNamed";

        /// <summary>
        /// The z coordinate to use for gem frames
        /// </summary>
        public const float Z_FRAME = 0.1f;
        /// <summary>
        /// Gems sit at depth zero; frames and dirt share 0.1 and relics 0.3 on one side of them,
        /// while extracted items at -0.2 sit on the other side.
        /// </summary>
        public const float Z_GEM = 0;
        /// <summary>
        /// The z coordinate to use for blockers like dirt, chains, ice
        /// </summary>
        public const float Z_DIRT = 0.1f;
        public const float Z_RELIC = 0.3f;
        public const float Z_EXTRACTED = -0.2f;

        /// <summary>
        /// Marked Serializable so it can be stored field by field; the copy constructor yields an
        /// independent copy because Vector3 and Color are structs and Intensity is a float.
        /// </summary>
        [Serializable]
        public class LightSettings
        {
            public Vector3 Rotation;
            public Color Color;
            public float Intensity;

            public LightSettings()
            {
            }

            /// <summary>
            /// A null clone throws NullReferenceException on the first field read.
            /// </summary>
            public LightSettings(LightSettings clone)
            {
                Rotation = clone.Rotation;
                Color = clone.Color;
                Intensity = clone.Intensity;
            }
        }

        /// <summary>
        /// Kinds of board cell; CellModel.Clear resets a cell to Container.
        /// </summary>
        public enum CellType
        {
            Container,
            Solid,
            Emitter,
            Consumer,
            Import,
            Export,
            SpecialEmitter,
        }

        /// <summary>
        /// WidgetInstanceModel defaults its SpawnEffect to Widget.
        /// </summary>
        public enum SpawnVisualEffect 
        {
            Match,
            Pregame,
            Widget,
        }

        public enum DestroyVisualEffect
        {
            Match,
            Bomb,
            Flame,
            Rainbow,
        }

        public enum MatchType
        {
            Removal,
            Spawn,
            Bomb,
            Merge,
        }

        /// <summary>
        /// Match shapes a RuleModel can require; RuleModel defaults to Linear3.
        /// </summary>
        public enum RulePattern
        {
            Linear3,
            Linear4,
            Linear5,
            LShape5,
            TShape5,
            TShape6,
            TShape7,
            TShape8,
            Cross5,
            Cross6,
            Cross7,
            Cross8,
            Singleton,
            Merge,
        }

        public enum WidgetVisualTrigger
        {
            Particle, // The widget emits a particle that triggers the effect
            CatchFire, // One of the blank cells catches fire, then explodes after a certain amount of time, triggering effect
        }

        /// <summary>
        /// What a rule does once its pattern matches; RuleModel.IsSpawner is true only for the
        /// three Spawn values here.
        /// </summary>
        public enum RuleEffect
        {
            Clear,
            SpawnLinearBomb,
            SpawnRadialBomb,
            SpawnRainbowBomb,
            DetonateBomb,
            DetonateMerged
        }

        public enum MobilityModifier
        {
            Immobilize,
            Unswappable,
            NoChange
        }

        /// <summary>
        /// Each of the four directions maps to its opposite; any other value, such as an
        /// out-of-range cast integer, falls through to Left.
        /// </summary>
        public static Direction OppositeDirection(Direction dir)
        {
            switch (dir)
            {
                case Direction.Left: 
                    return Direction.Right;
                case Direction.Right: 
                    return Direction.Left;
                case Direction.Up: 
                    return Direction.Down;
                case Direction.Down: 
                    return Direction.Up;
                default: 
                    return Direction.Left;
            }
        }

        /// <summary>
        /// Only rows are compared when they differ, so columns are then ignored and the cells need
        /// not be adjacent. Example: first at Row 2, Col 3 and second at Row 1, Col 3 gives Up
        /// because 2 &gt; 1; first at (0,0) and second at (0,4) gives Right. Identical coordinates
        /// give Left, since Col &lt; Col is false.
        /// </summary>
        public static Direction FindDirection(CellCoord first, CellCoord second)
        {
            if (first.Row == second.Row)
            {
                return first.Col < second.Col ? Direction.Right : Direction.Left;
            }
            else
            {
                return first.Row > second.Row ? Direction.Up : Direction.Down;
            }
        }

        /// <summary>
        /// The layer mask corresponding to the Gems and Gem frames
        /// </summary>
        public static LayerMask GemLayerMask = ((LayerMask)(1 << 8));


        public enum CornerPosition
        {
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight
        }

        /// <summary>
        /// Each member is its own bit, so a gem can carry several at once; for example SpawnOnly |
        /// Unswapable is 1 + 8 = 9.
        /// </summary>
        [Flags]
        public enum GemProperties
        {
            SpawnOnly = 1 << 0, //1
            NotShuffled = 1 << 1, //2
            Fatigable = 1 << 2, //4
            Unswapable = 1 << 3, //8
            DoubleTappable = 1 << 4, // 16 
            RainbowPairable = 1 << 5, // 32
            ImmuneToBombs = 1 << 6, // 64
            RandomStartup = 1 << 7, // 128
            Dud = 1 << 8,    // 256
            ImmuneToSlingShot = 1 << 9,  // 512
        }

        /// <summary>
        /// Built on first read and cached in the static field below, so every later read returns
        /// the same helper instance.
        /// </summary>
        public static EnumFlagListHelper<Match3Constants.Color> ColorConverter
        {
            get
            {
                if (_colorConverter == null)
                {
                    _colorConverter = new EnumFlagListHelper<Match3Constants.Color>();
                }
                return _colorConverter;
            }
        }

        private static EnumFlagListHelper<Match3Constants.Color> _colorConverter = null;

        /// <summary>
        /// Same lazy build-and-cache pattern as ColorConverter, for cell property flags.
        /// </summary>
        public static EnumFlagListHelper<CellProperties> CellPropertiesConverter
        {
            get
            {
                if (_cellProportiesConverter == null)
                {
                    _cellProportiesConverter = new EnumFlagListHelper<CellProperties>();
                }
                return _cellProportiesConverter;
            }
        }

        private static EnumFlagListHelper<CellProperties> _cellProportiesConverter = null;

        /// <summary>
        /// This range test depends on the order of GemEffect: every normal bomb must lie between
        /// HorzBomb and RadialBomb.
        /// </summary>
        public static bool IsNormalBombEffect(Match3Constants.GemEffect effect)
        {
            // Comparisons use the enum's underlying integers and include both ends.
            return 
                (effect >= Match3Constants.GemEffect.HorzBomb) && 
                (effect <= Match3Constants.GemEffect.RadialBomb);
        }

        /// <summary>
        /// Depends on every merge effect lying between LinearLinear and SuperBomb in
        /// GemEffect.
        /// </summary>
        public static bool IsMergeBombEffect(Match3Constants.GemEffect effect)
        {
            return 
                (effect >= Match3Constants.GemEffect.LinearLinear) && 
                (effect <= Match3Constants.GemEffect.SuperBomb);
        }

        /// <summary>
        /// Spans HorzBomb through SuperBomb inclusive, so it accepts everything the normal and
        /// merge tests accept, plus any GemEffect declared between RadialBomb and LinearLinear.
        /// </summary>
        public static bool IsAnyBombEffect(Match3Constants.GemEffect effect)
        {
            return
                (effect >= Match3Constants.GemEffect.HorzBomb) &&
                (effect <= Match3Constants.GemEffect.SuperBomb);
        }

        /// <summary>
        /// Depends on ExtraMove1 to ExtraMove9 being consecutive in GemEffect.
        /// </summary>
        public static bool IsExtraMoveEffect(Match3Constants.GemEffect effect)
        {
            // Both ends are inclusive, so ExtraMove1 and ExtraMove9 themselves pass.
            return
                (effect >= Match3Constants.GemEffect.ExtraMove1) &&
                (effect <= Match3Constants.GemEffect.ExtraMove9);
        }

        /// <summary>
        /// Same lazy pattern as ColorConverter, for gem property flags.
        /// </summary>
        public static EnumFlagListHelper<GemProperties> GemPropertiesConverter
        {
            get
            {
                if (_gemProportiesConverter == null)
                {
                    _gemProportiesConverter = new EnumFlagListHelper<GemProperties>();
                }
                return _gemProportiesConverter;
            }
        }

        private static EnumFlagListHelper<GemProperties> _gemProportiesConverter = null;

        public static EnumFlagListHelper<BlockerProperties> BlockerPropertiesConverter
        {
            get
            {
                if (_blockerProportiesConverter == null)
                {
                    _blockerProportiesConverter = new EnumFlagListHelper<BlockerProperties>();
                }
                return _blockerProportiesConverter;
            }
        }

        private static EnumFlagListHelper<BlockerProperties> _blockerProportiesConverter = null;

        /// <summary>
        /// Color is already a flags enum, so the masks are its values or-ed together.
        /// </summary>
        public static readonly int BombColors = 
            (int)Match3Constants.Color.HorzBomb |
            (int)Match3Constants.Color.VertBomb |
            (int)Match3Constants.Color.RadialBomb |
            (int)Match3Constants.Color.RainbowBomb;

        /// <summary>
        /// The six plain gem colors combined into one mask; because Color is a flags enum, a value
        /// shares a bit with this mask only if it includes one of those six colors.
        /// </summary>
        public static readonly int BasicColors = 
            (int)Match3Constants.Color.Red |
            (int)Match3Constants.Color.Orange | 
            (int)Match3Constants.Color.Yellow |
            (int)Match3Constants.Color.Green |
            (int)Match3Constants.Color.Blue |
            (int)Match3Constants.Color.Purple;

        /// <summary>
        /// Flag bits for blockers, each a distinct power of two so they combine with |.
        /// </summary>
        [Flags]
        public enum BlockerProperties
        {
            Matchable       = 1 << 0,
            ImmuneToBombs   = 1 << 1,
            ImmuneToFatigue = 1 << 2,
        }

        /// <summary>
        /// Only one flag so far; any added flag needs a further distinct power of two to stay
        /// combinable.
        /// </summary>
        [Flags]
        public enum CellProperties
        {
            HideGrass = 1 << 0, // Tells the play field not to display grass behind the cell (the cell is an Import/Export
                                // is covered by an Import/Export, or is water, etc.)
        }

        /// <summary>
        /// Matches the Ice, Chain and Box blocker slots on CellContentModel and the DefaultIce,
        /// DefaultChain and DefaultBox names on BoardModel.
        /// </summary>
        public enum BlockerType
        {
            Ice,
            Chain,
            Box,
        }

        /// <summary>
        /// Effects a WidgetInstanceModel can apply; it defaults to SpawnGems.
        /// </summary>
        public enum WidgetEffect
        {
            SpawnGems,
            SpawnWeightedBombs,
            TransformGems,
            DestroyGems,
            RemoveUndesirables,
            SpawnBlockers,
        }

        /// <summary>
        /// Quarter-turn rotations; PlacementModel stores one per placement and defaults to None.
        /// </summary>
        public enum Rotation
        {
            None,
            Rot90,
            Rot180,
            Rot270
        }

        public enum FrameEdgeType
        {
            Full,
            TruncatedStart,
            TruncatedEnd,
            Truncated
        }

        public enum FrameCornerType
        {
            Inner,
            Outer,
            Diagonal
        }

        /// <summary>
        /// FindDirection returns Up when the second cell has a smaller row index, so rows grow
        /// downward.
        /// </summary>
        public enum Direction
        {
            Left,
            Right,
            Up,
            Down
        }

        #endregion
    }
}
