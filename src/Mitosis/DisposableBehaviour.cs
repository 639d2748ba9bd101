/*
 * Dispose calls CustomDispose only while Disposed is false and then sets it, so repeated calls do
 * nothing; subclasses can also set Disposed.
 */
using UnityEngine;
using System;

namespace Mitosis
{
    [Serializable]
    public abstract class DisposableBehaviour : MonoBehaviour
    {
        public bool Disposed { get; protected set; }

        public DisposableBehaviour()
        {
            this.Disposed = false;
        }

        public void Dispose()
        {
            if (this.Disposed == false)
            {
                CustomDispose();

                this.Disposed = true;
            }
        }

        protected abstract void CustomDispose();
    }
}
