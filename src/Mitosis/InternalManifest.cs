using System;
using System.Collections.Generic;

namespace Mitosis
{
    /// <summary>
    /// The manifest bundles are loaded by: every bundle entry the device has (shipped with the app or
    /// downloaded), grouped in one stack per bundle id (a base bundle and its extensions), each stack
    /// ordered by priority, highest first. Its entries are the device manifest's BundleEntry.
    /// </summary>
    public class InternalManifest : DeviceManifestModel, IDisposable
    {
        public class BundleStack
        {
            public string BundleID;
            public List<string> Dependencies = new List<string>();
            public List<BundleEntry> Stack = new List<BundleEntry>();

            public BundleStack(string bundleID)
            {
                BundleID = bundleID;
            }
        }

        private Dictionary<string, BundleStack> stacks = new Dictionary<string, BundleStack>();

        public BundleStack TryGetBundle(string bundleID)
        {
            BundleStack stack = null;
            stacks.TryGetValue(bundleID, out stack);
            return stack;
        }

        /// <summary>
        /// An entry with the same full id as one already listed replaces it.
        /// </summary>
        public void AddBundleEntry(BundleEntry entry)
        {
            BundleEntry old = FindEntry(entry.FullBundleID);
            BundleStack stack = TryGetBundle(entry.BundleId);
            if (stack == null)
            {
                stack = new BundleStack(entry.BundleId);
                stacks.Add(entry.BundleId, stack);
            }
            if (old != null)
            {
                Entries.Remove(old);
                stack.Stack.Remove(old);
            }
            Entries.Add(entry);
            stack.Stack.Add(entry);

            if (entry.Dependencies != null)
            {
                foreach (string dependency in entry.Dependencies)
                {
                    if (!stack.Dependencies.Contains(dependency))
                    {
                        stack.Dependencies.Add(dependency);
                    }
                }
            }
        }

        public void SortAll()
        {
            foreach (BundleStack stack in stacks.Values)
            {
                stack.Stack.Sort((a, b) => b.Priority.CompareTo(a.Priority));
            }
        }

        public void Dispose()
        {
            stacks.Clear();
            Entries.Clear();
        }
    }
}
