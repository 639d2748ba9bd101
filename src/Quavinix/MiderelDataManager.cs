using UnityEngine;

namespace Quavinix
{
    /// <summary>
    /// Adds nothing to DataManager.
    /// </summary>
    public class MiderelDataManager : DataManager
    {
    }
}
