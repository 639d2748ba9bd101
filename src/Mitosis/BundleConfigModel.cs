/*
 * Describes configured asset bundles as an array of entries, with linear lookups by bundle id.
 */
using System;

namespace Mitosis
{
	[Serializable]
	public class BundleConfigModel
	{		
		[Serializable]
		public class BundleEntry
		{
			public bool IsInternal = true;
			public string BundleId;
			public int Priority;
			public string Hash = string.Empty;
			public int DownloadStage;
			public bool IsDevOnly;
			public bool IsScene;
			public string[] Dependencies;
		}

		public BundleEntry[] Entries;

		public BundleConfigModel()
		{
		}

		/// <summary>
		/// Returns the first entry whose BundleId equals name, or null. Entries must be set, and
		/// every BundleId scanned must be non-null.
		/// </summary>
		public BundleEntry FindEntry(string name)
		{
			BundleEntry entry = null;

			for (int i = 0; i < Entries.Length; i++)
			{
				if (Entries[i].BundleId.Equals(name))
				{
					entry = Entries[i];
					break;
				}
			}

			return entry;
		}

		// Returns priority or -1 if not found
		public int GetPriority(string name)
		{
			foreach (BundleEntry bundle in Entries)
			{
				if (bundle.BundleId == name)
				{
					return bundle.Priority;
				}
			}

			return -1;
		}
	}
}
