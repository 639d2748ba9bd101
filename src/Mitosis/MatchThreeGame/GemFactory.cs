/*
 * Builds nine weighted gem tables from a board's weight lists and draws gems from them with one
 * shared random generator. The constructor fills the NORMAL and NO_DROPPERS tables from GemWeights
 * at the given difficulty. It fills RANDOM1–3 and SPECIAL0–2 from per-slot weights, and FINALE
 * from FinaleGemWeights or, when that list is empty, from GemWeights. It then indexes the four
 * bomb definitions by colour and calls Reset to create the generator. Each NextGem variant draws
 * from its own table, while NextWeightedBomb draws from caller-supplied bomb weights.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Mitosis.MatchThreeGame
{
    public class GemFactory
    {
        /// <summary>
        /// Pairs a gem definition with the weight it carries in one table; the same instance can
        /// sit in both the NORMAL and NO_DROPPERS tables.
        /// </summary>
        public class ActiveGem
        {
            public GemData Data { get; private set; }
            public float Weight { get; private set; }

            public ActiveGem(GemData data, float weight)
            {
                Data = data;
                Weight = weight;
            }
        }

        /// <summary>
        /// Set when any gem admitted to the NORMAL table is a dropper; it decides whether a short
        /// NO_DROPPERS table triggers a warning.
        /// </summary>
        public bool ContainsDroppers { get; private set; }
        public bool IsMalformed { get; private set; }
        /// <summary>
        /// Exposes the NORMAL table's list itself rather than a copy.
        /// </summary>
        public List<ActiveGem> Gems { get { return _tables[NORMAL].Gems; } }

        /// <summary>
        /// Indices into _tables; RANDOM1–3 and SPECIAL0–2 are consecutive so the constructor can
        /// address them as base plus slot 0–2.
        /// </summary>
        const int NORMAL = 0;
        const int NO_DROPPERS = 1;
        const int RANDOM1 = 2;
        const int RANDOM2 = 3;
        const int RANDOM3 = 4;
        const int SPECIAL0 = 5;
        const int SPECIAL1 = 6;
        const int SPECIAL2 = 7;
        const int FINALE = 8;
        const int NUM_TABLES = 9;

        /// <summary>
        /// -1 means no fixed seed, so Reset creates an unseeded generator; any other value makes
        /// every Reset restart the same sequence.
        /// </summary>
        protected int _seed;
        protected IRandom _random;
        Table[] _tables = new Table[NUM_TABLES];
        /// <summary>
        /// Slots 0–3 hold the horizontal, vertical, radial and rainbow bomb definitions in that
        /// order; NextWeightedBomb's chosen index maps straight into this array, so its Weights are
        /// read in the same order.
        /// </summary>
        GemData[] _bombsByBombType = new GemData[4];

        public GemFactory(BoardModel board, Match3Constants.Difficulty difficulty, int seed = -1)
        {
            _seed = seed;
            IsMalformed = false;
            ContainsDroppers = false;

            for(int i = 0; i < NUM_TABLES;i++)
            {
                _tables[i] = new Table();
            }

            foreach(WeightedGemModel weight in board.GemWeights)
            {
                GemData data = Match3Data.Gems[weight.Name];

                // A gem enters the normal table only with a positive weight for this difficulty
                // and neither the SpawnOnly nor the RandomStartup property.
                if(weight.GetWeight(difficulty) > 0 && !data.HasProperty(Match3.GemProperties.SpawnOnly) && !data.HasProperty(Match3.GemProperties.RandomStartup))
                {
                    ActiveGem gem = new ActiveGem(data, weight.GetWeight(difficulty));
                    _tables[NORMAL].Add(gem);
                    ContainsDroppers |= data.IsDropper;

                    // Droppers are kept out of the NO_DROPPERS table, which shares the same
                    // ActiveGem instances with NORMAL.
                    if(!data.IsDropper)
                    {
                        _tables[NO_DROPPERS].Add(gem);
                    }
                }              
            }

            // Fewer than three candidates is only logged; construction continues with the tables
            // as built.
            if(_tables[NORMAL].Gems.Count < 3) Debug.LogWarning("Gem weights are malformed");
            if (ContainsDroppers && _tables[NO_DROPPERS].Gems.Count < 3) Debug.LogWarning("Gem weights are malformed");

            foreach (WeightedGemModel weight in board.RandomGemWeights)
            {
                GemData data = Match3Data.Gems[weight.Name];

                // Weights[0..2] feed RANDOM1..RANDOM3 respectively, so a weight of 0 at slot 1
                // leaves the gem out of RANDOM2 only.
                for(int i=0;i<3;i++)
                {
                    if (weight.Weights[i] > 0 && !data.HasProperty(Match3.GemProperties.RandomStartup))
                    {
                        ActiveGem gem = new ActiveGem(data, weight.Weights[i]);
                        _tables[i + RANDOM1].Add(gem);
                    }
                }
            }

            foreach (WeightedGemModel weight in board.SpecialGemWeights)
            {
                GemData data = Match3Data.Gems[weight.Name];

                for(int s = 0; s < 3; s++)
                {
                    if(weight.Weights[s] > 0 && !data.HasProperty(Match3.GemProperties.RandomStartup))
                    {
                        ActiveGem gem = new ActiveGem(data, weight.Weights[s]);
                        _tables[s + SPECIAL0].Add(gem);
                    }

                }
            }

            // Finale gems come from FinaleGemWeights slot 0 when that list has entries, otherwise
            // from GemWeights slot 1; droppers are excluded either way.
            if(board.FinaleGemWeights.Count != 0)
            {
                foreach(WeightedGemModel weight in board.FinaleGemWeights)
                {
                    GemData data = Match3Data.Gems[weight.Name];

                    if(weight.Weights[0] > 0 && !data.HasProperty(Match3.GemProperties.RandomStartup) && !data.IsDropper)
                    {
                        ActiveGem gem = new ActiveGem(data, weight.Weights[0]);
                        _tables[FINALE].Add(gem);
                    }
                }
            }
            else
            {
                foreach (WeightedGemModel weight in board.GemWeights)
                {
                    GemData data = Match3Data.Gems[weight.Name];

                    if (weight.Weights[1] > 0 && !data.HasProperty(Match3.GemProperties.RandomStartup) && !data.IsDropper)
                    {
                        ActiveGem gem = new ActiveGem(data, weight.Weights[1]);
                        _tables[FINALE].Add(gem);
                    }

                }
            }

            // When several gem definitions share a bomb colour, the one enumerated last takes the
            // slot; a colour with no definition leaves its slot null.
            foreach (GemData data in Match3Data.Gems.Values)
            {
                switch (data.Color)
                {
                    case Match3Constants.Color.HorzBomb:
                        _bombsByBombType[0] = data;
                        break;
                    case Match3Constants.Color.VertBomb:
                        _bombsByBombType[1] = data;
                        break;
                    case Match3Constants.Color.RadialBomb:
                        _bombsByBombType[2] = data;
                        break;
                    case Match3Constants.Color.RainbowBomb:
                        _bombsByBombType[3] = data;
                        break;
                }
            }

            // The generator is created last, after all tables are filled.
            Reset();
        }

        /// <summary>
        /// Seeds the random number generator.
        /// </summary>
        public void Reset()
        {
            // With a fixed seed, calling Reset again replays the same draws from the start; with
            // -1 each call gets a fresh generator.
            if(_seed == -1)
            {
                _random = RandomService.Inst.Create();
            }
            else
            {
                _random = RandomService.Inst.Create(_seed);
            }
        }

        /// <summary>
        /// Returns a random gem, according to the weightings defined in the data file.
        /// </summary>
        public GemData NextGem()
        {
            return _tables[NORMAL].NextGem(_random);
        }

        public GemData NextGemNoDroppers()
        {
            return _tables[NO_DROPPERS].NextGem(_random);
        }

        public GemData NextGemRandom1()
        {
            return _tables[RANDOM1].NextGem(_random);
        }

        public GemData NextGemRandom2()
        {
            return _tables[RANDOM2].NextGem(_random);
        }

        public GemData NextGemRandom3()
        {
            return _tables[RANDOM3].NextGem(_random);
        }

        public GemData NextGemSpecial0()
        {
            return _tables[SPECIAL0].NextGem(_random);
        }

        public GemData NextGemSpecial1()
        {
            return _tables[SPECIAL1].NextGem(_random);
        }

        public GemData NextGemSpecial2()
        {
            return _tables[SPECIAL2].NextGem(_random);
        }

        public GemData NextGemFinale()
        {
            return _tables[FINALE].NextGem(_random);
        }

        public GemData NextWeightedBomb(WeightedBombModel weightedBombs)
        {
            // Uses the same cumulative-subtraction pick as Table.NextGem, but over the caller's
            // weights. For example, weights [1,0,3,0] give sum 4; a value of 2.5 leaves 1.5 after
            // slot 0 and 1.5 after slot 1, then drops to -1.5 at slot 2, returning the radial
            // bomb.
            float sum = 0;
            foreach (float weight in weightedBombs.Weights)
                sum += weight;

            int index = 0;
            float value = _random.NextFloat(sum);

            while (value > 0 && index < weightedBombs.Weights.Length)
            {
                value -= weightedBombs.Weights[index];
                if (value > 0)
                    index++;
            }

            return _bombsByBombType[index];
        }

        /// <summary>
        /// Holds one weighted list plus the running total of its weights, which Add keeps current
        /// so NextGem needs no re-summing.
        /// </summary>
        private class Table
        {
            public float WeightSum;
            public List<ActiveGem> Gems = new List<ActiveGem>();

            public void Add(ActiveGem gem)
            {
                Gems.Add(gem);
                WeightSum += gem.Weight;
            }

            public GemData NextGem(IRandom random)
            {
                // An empty table, or one whose weights sum to zero or less, yields the gem
                // registered as "Red" instead of drawing.
                if(Gems.Count == 0 || WeightSum <= 0)
                    return Match3Data.Gems["Red"];

                int index = 0;
                // Weights are subtracted in list order until value is zero or below. For weights
                // [2,3,5], sum 10 and value 4: 4-2=2 moves on to index 1, then 2-3=-1 stops there.
                // A value of exactly 0 returns the first gem.
                float value = random.NextFloat(WeightSum);

                while(value > 0 && index < Gems.Count)
                {
                    value -= Gems[index].Weight;
                    if(value > 0)
                        index++;
                }

                return Gems[index].Data;
            }
        }

    }
}
