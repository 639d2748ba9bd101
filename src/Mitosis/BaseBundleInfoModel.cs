// Class that gets populated with the JSON parsed data from the JSON file on disk

using System;
using UnityEngine;

namespace Mitosis
{
  /// <summary>
  /// Empty base type for JSON bundle entries.
  /// </summary>
  [Serializable]
  public class BaseBundleInfoModel {
  }

}
