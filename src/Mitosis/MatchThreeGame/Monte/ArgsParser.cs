using System;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// Reads "-name value" pairs and "-flag" switches from the command line.
    /// </summary>
    public static class ArgsParser
    {
        /// <summary>
        /// The argument after the named one; throws when the name is missing or has no value.
        /// </summary>
        public static string GetArgParam(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            if (index < 0 || index + 1 >= args.Length)
            {
                throw new ArgumentException("Missing argument " + name);
            }
            return args[index + 1];
        }

        public static bool ArgExists(string[] args, string name)
        {
            return Array.IndexOf(args, name) >= 0;
        }
    }
}
