using UnityEngine;

namespace Mitosis
{
    // Mark a component to be a scene anchor for loading and unloading additive scenes.
    //
    // @note: Makes assumption that a given scene is only allowed a single anchor.
    public class SceneAnchor : MonoBehaviour
    {
        /// <summary>
        /// Defaults to false; the component carries no other state.
        /// </summary>
        public bool persistentChildren = false;
    }
}
