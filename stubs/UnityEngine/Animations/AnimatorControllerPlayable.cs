// Stand-in for Unity's AnimatorControllerPlayable, which the game's state machine behaviours receive.
namespace UnityEngine.Animations
{
    public partial struct AnimatorControllerPlayable { }
}
