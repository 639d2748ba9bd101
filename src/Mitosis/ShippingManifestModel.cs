/*
 * Lists the bundles shipped with the app together with an epoch time. FindEntry scans Entries by
 * bundle id and returns null when nothing matches, so Entries must be set before it is called.
 */
using System;

namespace Mitosis
{
	[Serializable]
	public class ShippingManifestModel
	{
		[Serializable]
		public class BundleEntry
		{
			public string BundleId;
			public int Priority;
			public string[] Dependencies;
			public string Hash;

			public BundleEntry ()
			{
			}
		}

		public int EpochTime;
		public BundleEntry[] Entries;
		public ShippingManifestModel ()
		{
		}

		public BundleEntry FindEntry (string bundleId)
		{
            foreach (BundleEntry entry in Entries)
			{
				if (entry.BundleId == bundleId)
				{
					return entry;
				}
			}

			return null;
		}
	}
}
