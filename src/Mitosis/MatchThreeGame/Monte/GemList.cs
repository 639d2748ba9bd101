using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// A scripted spawn sequence: gem names from a JSON array file, taken in order and started
    /// again from the first once all are used.
    /// </summary>
    public class GemList
    {
        private readonly List<string> _gems;
        private int _next;

        public GemList(string file)
        {
            _gems = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(file));
        }

        public string peekNextGem()
        {
            return _gems[_next];
        }

        public void IncrGem()
        {
            _next = (_next + 1) % _gems.Count;
        }
    }
}
