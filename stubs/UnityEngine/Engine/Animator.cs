// Stand-in for Unity's Animator: keeps its parameters and triggers; layer weights are not kept.
// Controllers are not described (the clips' events: AnimatorClipEvents.cs; the state machine of an Animator whose description lists its
// controller's behaviours: AnimatorStateMachine.cs): otherwise the current state is an empty state that matches no name, and a controller
// holds no state machine behaviours.
// While it has a controller it sends OnAnimatorMove to its object's scripts each frame, as Unity does.
using System.Collections.Generic;
using System.Linq;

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
        public void SetTrigger(int id) { _parameters[id] = true; OnParameterSet(id, true); OnTrigger(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { _parameters[id] = false; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { _parameters[id] = value; OnParameterSet(id, value); }
        public void SetInteger(string name, int value) { _parameters[StringToHash(name)] = value; }
        public void SetFloat(string name, float value) { _parameters[StringToHash(name)] = value; }

        public int GetLayerIndex(string layerName) { return -1; }
        public void SetLayerWeight(int layerIndex, float weight) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(_state); }

        public T GetBehaviour<T>() where T : StateMachineBehaviour { return Behaviours.OfType<T>().FirstOrDefault(); }
        public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return Behaviours.OfType<T>().ToArray(); }

        internal override void AttachTo(GameObject go) { base.AttachTo(go); EngineComponents.Register(this); }

        void IFrameStep.Step(float deltaTime)
        {
            StepClipEvents(deltaTime);
            StepStateMachine();
            if (runtimeAnimatorController == null) return;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled) Messages.Send(mb, "OnAnimatorMove");
        }
    }

    public partial struct AnimatorStateInfo
    {
        readonly int _state;
        internal AnimatorStateInfo(int state) { _state = state; }
        public int shortNameHash { get { return _state; } }
        public bool IsName(string name) { return _state != 0 && Animator.StringToHash(name) == _state; }
    }

    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash, Animations.AnimatorControllerPlayable controller) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash, Animations.AnimatorControllerPlayable controller) { }
    }
}
