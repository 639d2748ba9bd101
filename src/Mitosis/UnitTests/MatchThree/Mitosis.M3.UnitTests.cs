using System.IO;
using UnityEngine;

namespace Mitosis.UnitTests.MatchThree
{
    public static class TestM3Json
    {
        const int Alpha = 0;

        /// <summary>
        /// Resolves paths against Application.dataPath, which is the project's Assets folder in the
        /// editor.
        /// </summary>
        static string ToAbsolutePath(string relativeAssetPath)
        {
            return Path.Combine(Application.dataPath, relativeAssetPath);
        }

        static bool FileExists(string relativeAssetPath)
        {
            return File.Exists(ToAbsolutePath(relativeAssetPath));
        }

        public static void Run()
        {
        }
    }
}
