/*
 * Hands out seeded random number generators from one master generator, so every generator made by
 * Create() follows from the master seed and a run can be repeated by reusing that seed. Inst
 * lazily creates the single service. Initialize must run before Create(), because the master
 * supplies each new seed. An optional factory replaces the default RNG class for every generator
 * made afterwards.
 */
using UnityEngine;
using System;

namespace Mitosis
{
    public class RandomService
    {
        public delegate IRandom Factory(int seed);

        private static RandomService _inst;
        private Factory _factory;
        private IRandom _master;

        private RandomService() {}

        public static RandomService Inst
        {
            get { if (_inst==null) { _inst = new RandomService(); } return _inst; }
        }
        public IRandom Master
        {
            get { return _master; }
        }
        public void Initialize(Factory factory=null, int masterSeed=-1)
        {
            _factory = factory;

            var seeder = new System.Random();

            // -1 means "pick a seed": a fresh System.Random supplies one and it is logged so the
            // run can be replayed, which also means -1 itself can't be chosen as a master seed.
            if (masterSeed==-1)
            {
                int seed = seeder.Next();
                Debug.Log("master seed: " + seed);
                _master = new RNG(seed);
            }
            else
            {
                _master = new RNG(masterSeed);
            }
        }
        public void Uninitialize()
        {
            _factory = null;
            _master = null;
        }

        // Create a random number generator and return it.
        //
        // @return  Random number generator instance.
        public IRandom Create()
        {
            if (_factory!=null)
            {
                // Each call advances the master, so the order of Create() calls decides which seed
                // each generator receives.
                return _factory(_master.Next());
            }

            return new RNG(_master.Next());
        }
        public IRandom Create(int seed)
        {
            if (_factory!=null)
            {
                return _factory(seed);
            }

            return new RNG(seed);
        }
    }

    public class RNG : IRandom
    {
        protected int _seed;
        protected System.Random _random;

        public RNG(int seed)
        {
            _seed = seed;
            _random = new System.Random(_seed);
        }

        public int Seed { get { return _seed; } }
        public int Next()
        { return _random.Next(); }
        public int Next(int max)
        { return _random.Next(max); }
        public int Next(int min, int max)
        { return _random.Next(min, max); }
        public float NextFloat()
        { return (float)_random.NextDouble(); }
        public float NextFloat(float max)
        { return (float)_random.NextDouble() * max; }
        /// <summary>
        /// For min 2 and max 5 with NextDouble returning 0.5 this gives 2 + 0.5 * 3 = 3.5; the
        /// NextDouble overload below scales the same way.
        /// </summary>
        public float NextFloat(float min, float max)
        { return min + NextFloat(max-min); }
        public double NextDouble()
        { return _random.NextDouble(); }
        public double NextDouble(double max)
        { return _random.NextDouble() * max; }
        public double NextDouble(double min, double max)
        { return min + NextDouble(max-min); }
        public void NextBytes(byte[] buffer)
        { _random.NextBytes(buffer); }
    }
}
