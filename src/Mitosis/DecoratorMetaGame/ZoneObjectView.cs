/*
 * Base for zone object views. Initialize stores the model, Setup caches the first Animator found
 * among the children, and each then calls a hook that subclasses override; Reset and LoadAnimation
 * are further hooks. Initialize must run before Setup, since subclass setup reads Model and
 * Animator.
 */
using UnityEngine;

namespace Mitosis.DecoratorMetaGame
{
    public class ZoneObjectView : MonoBehaviour
    {
        public ZoneObjectModel Model { get; private set; }
        public Animator Animator { get; private set; }

        public void Initialize(ZoneObjectModel model)
        {
            Model = model;
            Internal_Initialize(model);
        }

        public virtual void Internal_Initialize(ZoneObjectModel model)
        {

        }

        public virtual void Setup(ITaskDataProvider info)
        {
            Animator = gameObject.GetComponentInChildren<Animator>();
            Internal_Setup(info);
        }

        protected virtual void Internal_Setup(ITaskDataProvider model)
        {

        }

        public virtual void Reset(ITaskDataProvider info)
        {
            Internal_Reset(info);
        }

        protected virtual void Internal_Reset(ITaskDataProvider model)
        {

        }

        public virtual bool LoadAnimation(string assetKey, string animationKey, AnimatorOverrideController controller)
        {
            return false;
        }
    }
}
