// Stand-in for CUDLR, the remote debug console: commands are static methods marked [Command]; a
// typed line runs the command whose name is its longest matching prefix, with the rest of the line
// split on spaces as its arguments. Console.Log writes to standard output and keeps the last lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CUDLR
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public readonly string Name;

        public CommandAttribute(string name, string help, bool runOnMainThread) { Name = name; }
    }

    public static class Console
    {
        const int KeptLines = 200;
        public static readonly List<string> Lines = new List<string>();

        public static void Log(string text)
        {
            System.Console.WriteLine(text);
            Lines.Add(text);
            if (Lines.Count > KeptLines) Lines.RemoveAt(0);
        }

        // Runs one typed line; call it from the frame loop's thread, as every command runs on the main thread.
        public static void Run(string line)
        {
            line = line.Trim();
            var match = Commands()
                .Where(c => line == c.Name || line.StartsWith(c.Name + " "))
                .OrderByDescending(c => c.Name.Length)
                .FirstOrDefault();
            if (match.Method == null)
            {
                Log("unknown command: " + line);
                return;
            }
            string[] args = line.Substring(match.Name.Length).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                match.Method.Invoke(null, match.Method.GetParameters().Length == 0 ? null : new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                Log("command failed: " + e.InnerException);
            }
        }

        // The [Command] methods of the loaded assemblies that can use the attribute.
        static IEnumerable<(string Name, MethodInfo Method)> Commands()
        {
            Assembly own = typeof(CommandAttribute).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == own || a.GetReferencedAssemblies().Any(n => n.Name == own.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (Attribute: m.GetCustomAttribute<CommandAttribute>(), Method: m))
                .Where(c => c.Attribute != null)
                .Select(c => (c.Attribute.Name, c.Method));
        }
    }
}
