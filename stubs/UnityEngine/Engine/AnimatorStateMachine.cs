// Stands in for the state machine of an Animator's controller. Controllers are not described, so an Animator's description may
// list its controller's state machine behaviours by type: "behaviours": ["AnimationCallback"]; only such an Animator runs a machine.
// It starts in the controller's rest state, an empty state with no name. A trigger moves it from its current state into the state
// of the trigger's name. A state has no clip, so it ends on the Animator's next frame and the machine comes to rest in the empty
// state until the next trigger. Each move calls OnStateExit on the behaviours with the state left, then OnStateEnter with the
// state entered (shortNameHash: the hash of the state's name); GetCurrentAnimatorStateInfo answers the current state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Animator
    {
        public List<string> behaviours = new List<string>();

        StateMachineBehaviour[] _behaviourInstances;
        int _state;
        int _enteredFrame;

        StateMachineBehaviour[] Behaviours
        {
            get { return _behaviourInstances ?? (_behaviourInstances = behaviours.Select(b => (StateMachineBehaviour)Activator.CreateInstance(PrefabDescription.FindType(b), true)).ToArray()); }
        }

        void OnTrigger(int id)
        {
            if (behaviours.Count > 0) MoveTo(id);
        }

        void StepStateMachine()
        {
            if (_state != 0 && Time.frameCount > _enteredFrame) MoveTo(0);
        }

        void MoveTo(int state)
        {
            foreach (StateMachineBehaviour b in Behaviours) b.OnStateExit(this, new AnimatorStateInfo(_state), 0);
            _state = state;
            _enteredFrame = Time.frameCount;
            foreach (StateMachineBehaviour b in Behaviours) b.OnStateEnter(this, new AnimatorStateInfo(_state), 0);
        }
    }
}
