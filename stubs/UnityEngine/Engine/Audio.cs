// Stand-in for Unity's audio clip asset and AudioSource component: nothing is heard.
namespace UnityEngine
{
    public partial class AudioClip : Object { }

    public partial class AudioSource : Behaviour
    {
        [field: SerializeField] public bool ignoreListenerPause { get; set; }
    }
}
