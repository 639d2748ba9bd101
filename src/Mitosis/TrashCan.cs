/*
 * Tears down object hierarchies by moving each object under a shared "[TrashCan]" container,
 * disposing its DisposableBehaviour and destroying it; Create must run first so that container
 * exists.
 */
using Quavinix;
using UnityEngine;

namespace Mitosis
{
    public class TrashCan : MonoBehaviour {
        public static GameObject Container { get; private set; }
        public static void Create() {
            Container = ObjectUtil.CreateEmptyObject("[TrashCan]", MitosisApp.Instance.gameObject);
        }

        public static void DestroyAll(GameObject parent, bool keepParent = false) {
            DestroyAll(parent.transform, keepParent);
        }
        public static void DestroyAll(Transform parent, bool keepParent = false) {
            if (parent.childCount > 0) {
                // Children are copied first because reparenting them below would change the
                // collection being enumerated.
                var toBeDestroyed = new System.Collections.Generic.List<Transform>(parent.childCount);
                foreach (Transform child in parent) {
                    toBeDestroyed.Add(child);
                }
                foreach (Transform child in toBeDestroyed) {
                    DestroyAll(child, keepParent: false);
                }
            }
            if (!keepParent) {
                // Moving the object out at once takes it off its parent before Unity's deferred
                // destroy runs.
                parent.SetParent(Container.transform);
                var disposable = parent.GetComponent<DisposableBehaviour>();
                if (disposable != null) {
                    disposable.Dispose();
                }
                Object.Destroy(parent.gameObject);
            }
        }
    }
}
