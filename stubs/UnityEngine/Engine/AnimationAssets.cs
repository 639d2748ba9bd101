// Stand-in for Unity's animation assets (controllers, override controllers, clips) and the legacy
// Animation component. Loaded assets are blank placeholders: a controller holds no clips.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Always an empty array in this stub; Unity returns the clips the controller uses.
        /// </summary>
        public virtual AnimationClip[] animationClips { get { return new AnimationClip[0]; } }
    }

    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> _overrides = new Dictionary<string, AnimationClip>();
        readonly RuntimeAnimatorController _controller;

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { _controller = controller; }

        public AnimationClip this[string name] { set { _overrides[name] = value; } }

        public override AnimationClip[] animationClips
        {
            get
            {
                AnimationClip[] clips = _controller != null ? _controller.animationClips : new AnimationClip[0];
                return clips.Select(c => _overrides.TryGetValue(c.name, out AnimationClip o) && o != null ? o : c).ToArray();
            }
        }
    }

    public partial class AnimationClip : Object { }

    public partial class Animation : Behaviour { }
}
