/*
 * Generic singleton base for manager components. The first instance to wake claims the static
 * Instance, and later ones only raise numInstances. Dispose runs the base cleanup hook and then
 * the subclass hook, once, guarded by the Disposed flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mitosis
{
    public abstract class BaseManagerStub : DisposableBehaviour { }

    public abstract class BaseManager<T> : BaseManagerStub
        where T : BaseManagerStub
    {
        public static bool Exists { get { return Instance != null; } }

        public static T Instance { get; protected set; }
        public static int numInstances = 0;

        protected BaseManager() { }

        void Awake()
        {
            numInstances++;

            if (Instance == null)
            {
                Instance = GetComponent<T>();
            }
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                BaseCustomDispose();
                CustomDispose();
                Disposed = true;
            }
        }

        protected virtual void BaseCustomDispose()
        {
        }
    }
}
