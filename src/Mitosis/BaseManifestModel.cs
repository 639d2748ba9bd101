// Class that gets populated with the JSON parsed data from the JSON file on disk
using System;
using UnityEngine;

namespace Mitosis {
  [Serializable]
  public class BaseManifestModel
  {
    /// <summary>
    /// Filled from the manifest JSON; null if the key is missing.
    /// </summary>
    public BaseBundleInfoModel[] Bundles;
  }

}
