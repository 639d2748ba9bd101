/*
 * Dispose runs CustomDispose only the first time and then sets Disposed, which only this class can
 * change.
 */
namespace Mitosis
{
    public abstract class DisposableObject
    {
        public bool Disposed { get; private set; }

        public DisposableObject()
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
