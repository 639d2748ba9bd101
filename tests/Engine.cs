using System;
using System.IO;
using Mitosis;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Test helper: a fresh engine (empty scene, clock at zero, its own persistentDataPath) and the
    // framework's Updater object, as the app object would carry it.
    public static class Engine
    {
        public static string RepoRoot
        {
            get
            {
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) return dir.FullName;
                throw new InvalidOperationException("repo root not found");
            }
        }

        public static void Fresh()
        {
            StandInPlayer.Reset();
            string persistent = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            StandInPlayer.SetPaths(Path.Combine(RepoRoot, "Assets"), persistent);
            new GameObject("Updater").AddComponent<Updater>().Initialize(Updater.ChronoStyle.Unlimited, 0.01666666666f);
        }

        public static void Frames(int count) { StandInPlayer.RunFrames(count); }
    }
}
