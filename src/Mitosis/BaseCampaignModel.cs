/*
 * Empty serializable campaign model; it declares no fields or methods.
 */
using System;

using UnityEngine;

namespace Mitosis {
  [Serializable]
  public class BaseCampaignModel {
  }
}
