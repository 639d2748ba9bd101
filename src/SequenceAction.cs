/*
 * Runs a list of child actions built from the model's action keys, either all at once or one after
 * another, and completes when they are done. Each child that starts has its toggle added to an
 * AndToggle and its change event routed to Action_ChangedEvent, which moves on only when every
 * gathered toggle is true. ResetSequence sets all child toggles false and copies the children into
 * the working list before each play. Completion zeroes the index and clears the AndToggle, so the
 * sequence can be played again.
 */
using System.Collections.Generic;
using UnityEngine;
using Mitosis;
using Mitosis.DecoratorMetaGame;

public class SequenceAction : BaseAction
{
    private int m_actionIndex;

    /// <summary>
    /// This is the per-play copy of m_actions that m_actionIndex walks through.
    /// </summary>
    private List<BaseAction> m_workingActions = new List<BaseAction>();
    private List<BaseAction> m_actions = new List<BaseAction>();

    private AndToggle m_actionsToggle = new AndToggle();

    public SequenceAction(DecoratorMetaSceneSequenceActionModel data, ActionHandler handler)
    {
        _data = data;
        m_actionIndex = 0;
        // Create all the actions.. 
        foreach (string key in data.actionKeys)
        {
            // Keys that produce no action are dropped, so there may be fewer children than keys.
            BaseAction action = handler.CreateAction(key);
            if (action != null)
            {
                m_actions.Add(action);
            }
        }
    }

    private void ResetActions()
    {
        m_actionIndex = 0;
        foreach (var item in m_actions)
        {
            if (item != null)
            {
                item.GetToggle().SetValue(false);
            }
            else
            {
                foreach (var a in m_actions)
                {
                    if(a != null)
                    {
                        UnityEngine.Debug.Log(a._data.Key);
                    }
                }
            }
        }
    }

    private void ResetSequence()
    {
        GetToggle().SetValue(false);
        m_workingActions.Clear();
        ResetActions();
        m_workingActions.AddRange(m_actions);
    }

    private void PlayNextAction()
    {
        DecoratorMetaSceneSequenceActionModel sequenceAction = _data as DecoratorMetaSceneSequenceActionModel;
        if (sequenceAction.isParallel)
        {
            foreach (var action in m_workingActions)
            {
                // Every toggle is gathered before any child starts, so the AndToggle already holds
                // all children when the first one finishes.
                if(action != null)
                     m_actionsToggle.Add(action.GetToggle());
            }
            // All children start here and the index ends at Count, so the next all-true change
            // completes the sequence instead of playing more.
            for (; m_actionIndex < m_workingActions.Count;)
            {
                ProcessNextAction(m_workingActions[m_actionIndex]);
                m_actionIndex++;
            }
        }
        else
        {
            if (m_actionIndex < m_workingActions.Count)
            {
                // Toggles accumulate across steps; for example, after three children the AndToggle
                // holds three toggles, and the third turning true starts the fourth.
                m_actionsToggle.Add(m_workingActions[m_actionIndex].GetToggle());

                ProcessNextAction(m_workingActions[m_actionIndex]);
                m_actionIndex++;
            }
            else
            {
                // A sequence whose index has reached the end, including an empty one, completes
                // here.
                OnActionComplete();
            }
        }
    }

    public override void Internal_PlayAction()
    {
        base.Internal_PlayAction();

        ResetSequence();
        PlayNextAction();
    }

    public override void Action_ChangedEvent(Toggle toggle)
    {
        // Any child's change reaches this method, including a change to false; nothing happens
        // until every gathered toggle is true.
        if (!m_actionsToggle.Value)
            return;

        if (m_actionIndex >= m_workingActions.Count)
        {
            OnActionComplete();
        }
        else
        {
            PlayNextAction();
        }
    }

    public override void OnActionComplete()
    {
        m_actionIndex = 0;
        m_actionsToggle.Clear();

        base.OnActionComplete();
    }

    private void ProcessNextAction(BaseAction action)
    {
        if (action != null)
        {
            // Removing before adding keeps exactly one subscription when the same child is started
            // again in a later play.
            action.GetToggle().ChangedEvent -= Action_ChangedEvent;
            action.GetToggle().ChangedEvent += Action_ChangedEvent;
            action.PlayAction();
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        foreach (BaseAction action in m_actions)
        {
            action.Dispose();
        }
        m_actions.Clear();

        foreach (BaseAction action in m_workingActions)
        {
            action.Dispose();
        }
        m_workingActions.Clear();
    }
}
