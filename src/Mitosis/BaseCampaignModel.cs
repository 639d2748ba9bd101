using System;

using UnityEngine;
using SimpleJSON;

namespace Mitosis {
  /// <summary>
  /// Empty base type for campaign data.
  /// </summary>
  [Serializable]
  public class BaseCampaignModel {
  }
}
