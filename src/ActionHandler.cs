/*
 * Builds and runs scene-sequence actions for one SceneModel. A key is resolved to an action model
 * and turned into the matching BaseAction subclass. The action is then started, and its completion
 * is routed back to a caller's callback. PlaySequence sets the sequence-level callback, and
 * PlayAction starts an action after subscribing OnActionComplete to its ActionComplete event. Only
 * one action is tracked at a time, and every action started here shares the two callback fields.
 * Initialize must supply the scene before any key can be resolved.
 */
using UnityEngine;
using System;
using Mitosis;
using Mitosis.DecoratorMetaGame;

public class ActionHandler : MonoBehaviour
{
    /// <summary>
    /// Set only through Initialize; GetActionModel reads its Actions and Sequences, so it must be
    /// assigned before any key lookup.
    /// </summary>
    public Mitosis.DecoratorMetaGame.SceneModel Scene { get; private set; }

    /// <summary>
    /// The action most recently passed to PlayAction; OnActionComplete disposes it, and
    /// StopCurrentAction stops it and clears the reference.
    /// </summary>
    private BaseAction _currentAction;

    /// <summary>
    /// Set by every PlaySequence call and kept across actions; OnActionComplete calls it only when
    /// no per-action callback is set.
    /// </summary>
    private Action _SequenceComplete;
    /// <summary>
    /// Cleared by PlaySequence and set by PlayAction when given a callback; while set, it takes
    /// priority over the sequence callback.
    /// </summary>
    private Action _ActionComplete;

    public void Initialize(Mitosis.DecoratorMetaGame.SceneModel scene)
    {
        Scene = scene;
    }

    public BaseAction CreateAction(string actionKey)
    {
        BaseAction action = null;

        Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel actionModel = GetActionModel(actionKey);

        // An unknown key returns null here, and PlayAction ignores a null action, so no callback
        // runs for that key.
        if (actionModel == null)
            return action;

        // Each case casts the model with as, so its runtime type must match its ActionType or the
        // new action receives null data; an ActionType with no case leaves the result null.
        switch (actionModel.ActionType)
        {
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Animation:
                action = new AnimationAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceAnimationActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.MoveScaleRotate:
                action = new MoveScaleRotateAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceMoveScaleRotateActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.NavMesh:
                action = new NavMeshAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceNavMeshActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.None:
                // A plain BaseAction keeps its own default model rather than the looked-up one, so
                // it logs and looks up audio under that default model's key.
                action = new BaseAction();
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Sequence:
                // Sequences are the only actions handed this handler.
                action = new SequenceAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceActionModel, this);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Timeline:
                action = new TimelineAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceTimelineActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.SFX:
                action = new SFXAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceSFXActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.VFX:
                action = new VFXAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceVFXActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.PlayerName:
                action = new PlayerNameAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequencePlayerNameActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.UIDialog:
                action = new UIDialogAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceUIDialogActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Conversation:
                action = new ConversationAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceConversationActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.LookAt:
                action = new LookAtAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceLookAtActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.Inventory:
                action = new InventoryAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceInventoryActionModel);
                break;
            case Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel.ActionTypes.DialogBubble:
                action = new DialogBubbleAction(actionModel as Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceDialogBubbleActionModel);
                break;
        }

        return action;
    }

    public Mitosis.DecoratorMetaGame.DecoratorMetaSceneSequenceBaseActionModel GetActionModel(string actionKey)
    {
        // Plain actions are searched before sequences and the first match wins, so a key used in
        // both lists resolves to the plain action.
        foreach (DecoratorMetaSceneSequenceBaseActionModel action in Scene.Actions)
        {
            if (action.Key == actionKey)
            {
                return action;
            }
        }

        foreach (DecoratorMetaSceneSequenceActionModel sequence in Scene.Sequences)
        {
            if (sequence.Key == actionKey)
            {
                return sequence;
            }
        }
        return null;
    }

    public void PlaySequence(string actionKey, Action completionCallback)
    {
        _SequenceComplete = completionCallback;
        _ActionComplete = null;
        // An empty key finishes at once: with _ActionComplete cleared, OnActionComplete goes
        // straight to the sequence callback, disposing any leftover current action first.
        if(actionKey == string.Empty)
        {
            OnActionComplete();
            return;
        }
        BaseAction action = CreateAction(actionKey);
        PlayAction(action);
    }

    /// <summary>
    /// Replaces _currentAction without stopping or disposing the previous one.
    /// </summary>
    public void PlayAction(BaseAction action, Action actionComplete = null)
    {
        _currentAction = action;
        if (_currentAction != null)
        {
            // Both branches subscribe OnActionComplete; a null actionComplete leaves
            // _ActionComplete as it was, which PlaySequence clears.
            if (actionComplete != null)
            {
                _ActionComplete = actionComplete;
                _currentAction.ActionComplete += OnActionComplete;
            }
            else
                _currentAction.ActionComplete += OnActionComplete;

            // The action may wait for its Delay before running; completion reaches
            // OnActionComplete through ActionComplete no earlier than the next frame.
            _currentAction.PlayAction();
        }
    }

    /// <summary>
    /// Stop clears the action's ActionComplete, so neither stored callback runs for it, even if its
    /// completion was already scheduled.
    /// </summary>
    public void StopCurrentAction()
    {
        if (_currentAction != null)
        {
            _currentAction.Stop();
            _currentAction = null;
        }
    }

    public bool HasCurrentAction()
    {
        return (_currentAction != null);
    }

    /// <summary>
    /// The finished action is unsubscribed and disposed before the callback runs, so a callback
    /// that starts the next action through PlayAction does not leave the old one subscribed.
    /// _currentAction is not cleared here, so HasCurrentAction stays true until it is replaced or
    /// stopped.
    /// </summary>
    public void OnActionComplete()
    {
        Mitosis.Log.Show(Mitosis.Log.SEQUENCE_ACTION_CHANNEL, "Overall Action Done");
        if (_ActionComplete != null)
        {
            if (_currentAction != null)
            {
                _currentAction.ActionComplete -= OnActionComplete;
                _currentAction.Dispose();
            }
            _ActionComplete();
        }
        else if (_SequenceComplete != null)
        {
            if (_currentAction != null)
            {
                _currentAction.ActionComplete -= OnActionComplete;
                _currentAction.Dispose();
            }
            _SequenceComplete();
        }
    }
}
