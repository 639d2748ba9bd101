/*
 * Lists per-bundle enabled flags; an entry is enabled unless set otherwise.
 */
using System;

namespace Mitosis
{
	[Serializable]
	public class BundleEnablementModel
	{
		[Serializable]
		public class BundleEntry
		{
			public string BundleId;
			public bool Enabled = true;
		}

		public BundleEntry[] Entries;
	}
}
