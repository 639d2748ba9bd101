// Stand-in for Unity's Animator: keeps its parameters and triggers; layer weights are not kept.
// Controllers are not described, so no state machine runs (the clips' events: AnimatorClipEvents.cs): the current state is an empty state that
// matches no name, and a controller holds no state machine behaviours.
// While it has a controller it sends OnAnimatorMove to its object's scripts each frame, as Unity does.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour, IFrameStep
    {
        readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();

        [field: SerializeField] public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name ?? "") hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { _parameters[id] = true; OnParameterSet(id, true); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { _parameters[id] = false; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { _parameters[id] = value; OnParameterSet(id, value); }
        public void SetInteger(string name, int value) { _parameters[StringToHash(name)] = value; }
        public void SetFloat(string name, float value) { _parameters[StringToHash(name)] = value; }

        public int GetLayerIndex(string layerName) { return -1; }
        public void SetLayerWeight(int layerIndex, float weight) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public T GetBehaviour<T>() where T : StateMachineBehaviour { return null; }
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return new T[0]; }

        internal override void AttachTo(GameObject go) { base.AttachTo(go); EngineComponents.Register(this); }

        void IFrameStep.Step(float deltaTime)
        {
            StepClipEvents(deltaTime);
            if (runtimeAnimatorController == null) return;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled) Messages.Send(mb, "OnAnimatorMove");
        }
    }

    public partial struct AnimatorStateInfo
    {
        public int shortNameHash { get { return 0; } }
        public bool IsName(string name) { return false; }
    }

    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash, Animations.AnimatorControllerPlayable controller) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash, Animations.AnimatorControllerPlayable controller) { }
    }
}
