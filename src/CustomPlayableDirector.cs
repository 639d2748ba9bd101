using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// Signals OnGraphComplete once when its director sits paused at time zero, taken as the end of
/// playback.
/// </summary>
[RequireComponent(typeof(PlayableDirector))]
public class CustomPlayableDirector : MonoBehaviour
{
    private PlayableDirector m_director;
    private bool finished;

    public event System.Action OnGraphComplete;

    public void Reset()
    {
        finished = false;
        if(m_director == null)
        {
            m_director = GetComponent<PlayableDirector>();
        }
    }

    public PlayableDirector GetDirector()
    {
        // Getting the director rearms the completion signal for the next play.
        Reset();
        return m_director;
    }
    // track track length and fire signal not ideal but meeds to be this way other wise em.time is frane dependent
    public void Update()
    {
        if (m_director != null && m_director.state == PlayState.Paused && 
            m_director.playableAsset != null && m_director.time == 0 && !finished)
        {
            // The asset is cleared so the paused state does not match again; the next play has to
            // assign it anew.
            m_director.playableAsset = null;
            finished = true;
            if(OnGraphComplete != null)
                OnGraphComplete();
        }
    }
}
