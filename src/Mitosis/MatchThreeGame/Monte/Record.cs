using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Mitosis.MatchThreeGame.Monte
{
    /// <summary>
    /// The tallies of a simulation run by name: counters (a count, or a sum such as moves over
    /// all wins) and map records (histograms: how many times each value came up). Printing gives
    /// a counter as a share of a total, and a histogram in bins of the given width.
    /// </summary>
    public class Record
    {
        private static Record _inst;

        private readonly Dictionary<string, int> _records = new Dictionary<string, int>();
        private readonly Dictionary<string, SortedDictionary<int, int>> _mapRecords = new Dictionary<string, SortedDictionary<int, int>>();

        public static Record Inst
        {
            get { if (_inst == null) { _inst = new Record(); } return _inst; }
        }

        public void InitRecord(string name)
        {
            _records[name] = 0;
        }

        public void InitMapRecord(string name)
        {
            _mapRecords[name] = new SortedDictionary<int, int>();
        }

        public void IncrRecord(string name, int amount = 1)
        {
            _records[name] += amount;
        }

        public void IncrMapRecord(string name, int value)
        {
            int count;
            _mapRecords[name].TryGetValue(value, out count);
            _mapRecords[name][value] = count + 1;
        }

        public int getRecord(string name)
        {
            return _records[name];
        }

        /// <summary>
        /// "label: record / total (record/total)"; a total of 0 prints NaN.
        /// </summary>
        public void PrintRecord(string name, int logFileHandle, int total, string label = null)
        {
            Logger.Inst.Write((label ?? name) + ": " + ((double)_records[name] / total) + " (" + _records[name] + "/" + total + ")\n", logFileHandle);
        }

        public void PrintMapRecord(string name, int logFileHandle, int binWidth)
        {
            Logger.Inst.Write(name + ":\n", logFileHandle);
            foreach (KeyValuePair<int, int> bin in Bins(name, binWidth))
            {
                Logger.Inst.Write("\t" + bin.Key + ": " + bin.Value + "\n", logFileHandle);
            }
        }

        public JObject getMapRecordAsJObject(string name, int binWidth)
        {
            JObject o = new JObject();
            foreach (KeyValuePair<int, int> bin in Bins(name, binWidth))
            {
                o.Add(bin.Key.ToString(), bin.Value);
            }
            return o;
        }

        public void DeleteAll()
        {
            _records.Clear();
            _mapRecords.Clear();
        }

        /// <summary>
        /// Counts by the lowest value of each bin, e.g. width 5 puts 7 in bin 5.
        /// </summary>
        private SortedDictionary<int, int> Bins(string name, int binWidth)
        {
            SortedDictionary<int, int> bins = new SortedDictionary<int, int>();
            foreach (KeyValuePair<int, int> pair in _mapRecords[name])
            {
                int bin = (int)System.Math.Floor((double)pair.Key / binWidth) * binWidth;
                int count;
                bins.TryGetValue(bin, out count);
                bins[bin] = count + pair.Value;
            }
            return bins;
        }
    }
}
