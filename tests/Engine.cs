using System;
using System.IO;
using Mitosis;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Test helper: a fresh engine (empty scene, clock at zero, its own persistentDataPath) and a
    // utility app built as host/ builds the bootstrap object (it carries the framework's Updater).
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
            MitosisApp.Status = MitosisApp.AppStatus.Launched;
            Bootstrap.CreateApp(typeof(Mitosis.UnitTests.TEMPLATE.TestTemplateApp));
        }

        public static void Frames(int count) { StandInPlayer.RunFrames(count); }
    }
}
