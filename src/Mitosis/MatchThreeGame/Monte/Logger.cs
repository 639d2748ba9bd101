using System;
using System.Collections.Generic;
using System.IO;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// Writes the simulation's text to the console and to a log file. A handle is a file that
    /// Open returned (FileInfo opens the results and game logs); a negative handle writes to the
    /// console only. DebugWrite writes only in debug mode.
    /// </summary>
    public class Logger
    {
        private static Logger _inst;

        private readonly List<StreamWriter> _files = new List<StreamWriter>();
        private bool _debugMode;

        public static Logger Inst
        {
            get { if (_inst == null) { _inst = new Logger(); } return _inst; }
        }

        public void setMode(bool debugMode)
        {
            _debugMode = debugMode;
        }

        /// <summary>
        /// Starts the file afresh, making its folder if needed.
        /// </summary>
        public int Open(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            _files.Add(new StreamWriter(path, false));
            return _files.Count - 1;
        }

        public void Write(string text, int handle)
        {
            Console.Write(text);
            if (handle >= 0 && handle < _files.Count)
            {
                _files[handle].Write(text);
            }
        }

        public void DebugWrite(string text, int handle)
        {
            if (_debugMode) { Write(text, handle); }
        }

        /// <summary>
        /// Flushes and closes every file; their handles are no longer valid.
        /// </summary>
        public void tidyUp()
        {
            foreach (StreamWriter file in _files)
            {
                file.Dispose();
            }
            _files.Clear();
        }
    }
}
