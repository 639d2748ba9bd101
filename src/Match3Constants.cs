/*
 * Shared match-three constants: gem colours and special pieces as bit flags, difficulty levels,
 * the end-of-game results record, gem effects and goal types.
 */
using System;
using Newtonsoft.Json;

using UnityEngine;
using Newtonsoft.Json.Converters;

public class Match3Constants
{
    public const string NOT_NAMED = "NotNamed";

    /// <summary>
    /// Each value is a distinct power of two, so values combine and can be tested bitwise. For
    /// example, Red | Blue is 0x11, and (value &amp; Color.Blue) != 0 tests for blue. None is its
    /// own bit, 0x1000, not zero, so a value with no flags set does not equal None.
    /// </summary>
    [Flags]
    public enum Color
    {
        Red = 0x01,
        Orange = 0x02,
        Yellow = 0x04,
        Green = 0x08,
        Blue = 0x10,
        Purple = 0x20,
        HorzBomb = 0x40,
        VertBomb = 0x80,
        RadialBomb = 0x100,
        RainbowBomb = 0x200,
        Inert = 0x400,
        Dropper = 0x800,
        None = 0x1000,
        Random1 = 0x2000,
        Random2 = 0x4000,
        Random3 = 0x8000
    }

    public enum Difficulty
    {
        Easy,
        Normal,
        Hard,
    }

    /// <summary>
    /// A struct, so assigning or passing a GameResults copies every field.
    /// </summary>
    public struct GameResults
    {
        public enum ResultType
        {
            Winner,
            Loser,
            Draw,
            Quit
        }

        /// <summary>
        /// StringEnumConverter makes Newtonsoft write Result by name, such as "Winner", instead of
        /// as its integer.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public ResultType Result;
        public int Score;
        public int Stars;
        public int CoinsFromBombs;
        public int CoinsFromStars;
        public float TotalTimePlayed;
        public int SlingshotBoostsUsed;
        public int ShuffleBoostsUsed;
        public bool PreviouslyBeaten;
        public bool SkipFinale;
        public string BoardGuid;
    }

    public enum GemEffect
    {
        None,
        HorzBomb,
        VertBomb,
        RadialBomb,
        RainbowBomb,
        LinearLinear,
        LinearRadial,
        RadialRadial,
        RainbowLinear,
        RainbowRadial,
        SuperBomb,
        /// <summary>
        /// ExtraMove1 to ExtraMove9 are consecutive, so ExtraMove1 + (n - 1) gives the nth
        /// extra-move effect.
        /// </summary>
        ExtraMove1,
        ExtraMove2,
        ExtraMove3,
        ExtraMove4,
        ExtraMove5,
        ExtraMove6,
        ExtraMove7,
        ExtraMove8,
        ExtraMove9,
    }

    public enum GoalType
    {
        CollectGems,
        DropGems,
        CollectRelics,
        DestroyGems,
        Carpet
    }
}
