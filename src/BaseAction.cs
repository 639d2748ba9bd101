/*
 * Base for every scene-sequence action and the plain action for the None type. PlayAction logs the
 * start and, when the model's Delay is positive, waits for it through a DelayToggle. It then calls
 * Internal_PlayAction, which subclasses override and which here plays any sound or music bundled
 * under the action's key. Completion is deferred: OnActionComplete queues DelayedOnComplete for
 * the next frame, which marks m_actionToggle and invokes ActionComplete once. Dispose and Stop
 * drop the callback and destroy the stored audio object.
 */
using Mitosis.DecoratorMetaGame;
using System;
using UnityEngine;
using UnityEngine.Playables;

public class BaseAction : PlayableBehaviour, IDisposable
{
    public Action ActionComplete;

    protected Mitosis.DelayToggle m_delayToggle;
    /// <summary>
    /// Both audio methods write here, so when both find an item it holds the music object, and
    /// Dispose destroys only that one.
    /// </summary>
    protected AudioObject m_audioObject;
    /// <summary>
    /// False until completion; DelayedOnComplete sets it true, and some subclasses reset it at the
    /// start of play.
    /// </summary>
    protected Mitosis.BoolToggle m_actionToggle = new Mitosis.BoolToggle(false);

    public BaseAction()
    {
        _data = new DecoratorMetaSceneSequenceBaseActionModel();
    }

    public DecoratorMetaSceneSequenceBaseActionModel _data { get; protected set; }

    public void PlayAction()
    {
        Mitosis.Log.Show(Mitosis.Log.SEQUENCE_ACTION_CHANNEL, string.Format("Action Started - Type:{0}, Key:{1}, ", (_data.ActionType.ToString() + "Action"), _data.Key));

        SequenceTimelineDebugger.LogAction(this);

        // Zero or negative delays start play within this call.
        if (_data.Delay > 0.0f)
        {
            m_delayToggle = new Mitosis.DelayToggle(_data.Delay);
            m_delayToggle.StartDelay(OnDelayComplete);
        }
        else
        {
            Internal_PlayAction();
        }
    }

    public virtual void OnDelayComplete()
    {
        Internal_PlayAction();
    }

    public virtual void Internal_PlayAction()
    {
        // Overrides that do not call base, such as ConversationAction and InventoryAction, skip
        // this audio lookup.
        TryPlayAudioForSequence();
        TryPlayMusicForSequence();
    }
    
    private void TryPlayAudioForSequence()
    {
        // The bundle is looked up by "SFX_" plus the action key and filed under the SFX category
        // before playing.
        GameObject obj = DecoratorMetaPlayer.Instance.View.Factory.RequestAudioObject("SFX_" + _data.Key);

        if (obj)
        {
            var audio_item = obj.GetComponent<BundledAudioItem>();
            if (audio_item != null)
            {
                audio_item.CategoryName = "SFX";
                audio_item.AddToCategory();
                m_audioObject = AudioController.Play(audio_item.AudioItem.Name);
            }
        }
    }

    public void TryPlayMusicForSequence()
    {
        GameObject obj = DecoratorMetaPlayer.Instance.View.Factory.RequestAudioObject("MUSIC_" + _data.Key);

        if (obj)
        {
            var audio_item = obj.GetComponent<BundledAudioItem>();
            if (audio_item != null)
            {
                // Music items are filed under the SFX category as well, then played through
                // PlayMusic.
                audio_item.CategoryName = "SFX";
                audio_item.AddToCategory();
                m_audioObject = AudioController.PlayMusic(audio_item.AudioItem.Name);
            }
        }
    }

    /// <summary>
    /// Only a toggle switching to true completes the action; false values are ignored.
    /// </summary>
    public virtual void Action_ChangedEvent(Mitosis.Toggle toggle)
    {
        if (toggle.Value == false)
        {
            return;
        }

        OnActionComplete();
    }

    public virtual void OnActionComplete()
    {
        // Deferring one frame means callbacks never run inside the call that finished the action,
        // even when an action completes during PlayAction itself.
        Mitosis.Updater.ExecuteNextFrame(DelayedOnComplete);
    }

    public virtual void Stop()
    {
        Dispose();

        ActionComplete = null;

        m_delayToggle = null;
    }

    public Mitosis.BoolToggle GetToggle()
    {
        return m_actionToggle;
    }

    void DelayedOnComplete()
    {
        // Repeated completion calls in one play collapse into a single ActionComplete invocation
        // because the toggle is set before invoking.
        if (m_actionToggle == false)
        {
            Mitosis.Log.Show(Mitosis.Log.SEQUENCE_ACTION_CHANNEL, "Action Completed - " + _data.Key);

            m_actionToggle.SetValue(true);
            if (ActionComplete != null)
            {
                ActionComplete();
            }
        }
    }

    public virtual void Dispose()
    {
        ActionComplete = null;

        if (m_audioObject != null)
        {
            GameObject.DestroyObject(m_audioObject);
        }
        m_audioObject = null;
    }
}
