using System;
namespace Mitosis
{

    // UpdatableAction2
    //
    // UpdatableAction2 runs an action enough frames times to equal the cycleTime in seconds.
    // UpdatableAction2 can't remove itself from the update list, it must be removed explicitly or have
    // exectionCount set to less than zero.
    // Templated on action and 2 params for invoke.
    //
    public class UpdatableAction2<P1, P2> : BaseUpdatableAction<Action<P1, P2>> {
        protected P1 _param1; // Saved action param( s )
        protected P2 _param2;

        /// <summary>
        /// Protected so instances are built through Create, which takes the same arguments in the
        /// same order.
        /// </summary>
        protected UpdatableAction2(Action<P1, P2> action, P1 p1, P2 p2, int exectionCount, float cycleTime, bool isLateUpdate = false)
            : base(action, exectionCount, cycleTime, isLateUpdate) {
            _param1 = p1;
            _param2 = p2;
        }

        /// <summary>
        /// Invoked with the two params captured at creation, so later changes to the caller's
        /// variables do not reach the action.
        /// </summary>
        protected override void Execute() {
            _action(_param1, _param2);
        }

        public static UpdatableAction2<P1, P2> Create(Action<P1, P2> action, P1 param1, P2 param2, int exectionCount, float cycleTime, bool isLateUpdate = false) {
            return new UpdatableAction2<P1, P2>(action, param1, param2, exectionCount, cycleTime, isLateUpdate);
        }

    }

}
