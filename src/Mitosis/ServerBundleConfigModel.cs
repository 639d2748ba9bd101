/*
 * The server's view of bundle configuration, keyed by bundle id. GetPriority and GetHash return -1
 * or an empty string for ids that are not present.
 */
using System;
using System.Collections.Generic;

namespace Mitosis
{
	[Serializable]
	public class ServerBundleConfigModel
	{
		[Serializable]
		public class BundleEntry
		{
			public string BundleId = string.Empty;
			public int Priority;
			public string Hash = string.Empty;
			public int DownloadStage;

			public bool IsInternal = true;

			public bool IsDevOnly;
			public bool IsScene;
			public string[] Dependencies;

			public BundleEntry()
			{
			}

			/// <summary>
			/// Copies fields from a BundleConfigModel entry. Hash is not copied and stays empty,
			/// and Dependencies takes the same array instance rather than a copy.
			/// </summary>
			public BundleEntry( BundleConfigModel.BundleEntry argModel )
			{
				BundleId = argModel.BundleId;
				Priority = argModel.Priority;

				IsDevOnly = argModel.IsDevOnly;
				IsInternal = argModel.IsInternal;
				IsScene = argModel.IsScene;

				Dependencies = argModel.Dependencies;
				DownloadStage = argModel.DownloadStage;
			}
		}

		// DICTIONARY [bundle_id, BundleEntry]
		public Dictionary<string, BundleEntry> Entries = new Dictionary<string, BundleEntry>();

		public ServerBundleConfigModel()
		{
		}

		// Returns priority or -1 if not found
		public int GetPriority(string name)
		{
			int priority = -1;

			if (Entries.ContainsKey(name))
			{
				priority = Entries[name].Priority;
			}

			return priority;
		}

		// Returns hash or "" if not found
		public string GetHash(string name)
		{
			string hash = string.Empty;

			if (Entries.ContainsKey(name))
			{
				hash = Entries[name].Hash;
			}

			return hash;
		}
	}
}
