/*
 * Describes the bundles present on the device, with shipped and server epoch times. Each entry's
 * full id splits into a bundle id and an extension id, and an entry counts as internal when its
 * Url equals INTERNAL.
 */
using System;
using System.Collections.Generic;

namespace Mitosis
{
	[Serializable]
	public class DeviceManifestModel
	{
		public int ShippedEpochTime;
		public int ServerEpochTime;
		public List<BundleEntry> Entries = new List<BundleEntry>();
		public const string INTERNAL = "Internal";

		[Serializable]
		public class BundleEntry
		{
			public string FullBundleID;
			public string ExtensionID;
			public string BundleId;
			public int Priority;
			public int LoadStage;
			public string[] Dependencies;
			public string Url;
			public int EpochTime;
			public string Hash;

			public BundleEntry()
			{
			}

			/// <summary>
			/// Derives BundleId and ExtensionID from fullID; LoadStage, Dependencies, EpochTime and
			/// Hash keep their defaults.
			/// </summary>
			public BundleEntry(string fullID, int priority, bool isInternal, string url)
			{
				FullBundleID = fullID;
				GetIdsForBundleEntry(FullBundleID, out BundleId, out ExtensionID);
				Priority = priority;
				Url = url;
			}

			/// <summary>
			/// Splits at the first underscore. Example: "a_b_c" gives bundle "a" and extension
			/// "b_c", while "a" with no underscore gives bundle "a" and an empty extension.
			/// </summary>
			public static void GetIdsForBundleEntry(string fullID, out string argBundleId, out string argExtensionId)
			{
				int extIdx = fullID.IndexOf("_");

				if (extIdx == -1)
				{
					argBundleId = fullID;
					argExtensionId = string.Empty;
				}
				else
				{
					argBundleId = fullID.Substring(0, extIdx);
					argExtensionId = fullID.Substring(extIdx + 1, (fullID.Length - extIdx - 1));
				}
			}

			public bool IsInternal
			{
				get { return Url == INTERNAL; }
			}
		}

		/// <summary>
		/// Linear scan by exact full id; returns null when nothing matches.
		/// </summary>
		public BundleEntry FindEntry(string argFullBundleId)
		{
			foreach (BundleEntry entry in Entries)
			{
				if (entry.FullBundleID == argFullBundleId)
				{
					return entry;
				}
			}

			return null;
		}
	}
}
