/*
 * Eases a target object's world position, rotation and scale toward an end object over the model's
 * duration, or snaps it straight to the end when the duration is zero or less. The constructor
 * gets the target, start and end objects from the asset factory; when the target has a
 * NavMeshAgent in its children, the root is zeroed and the agent's object becomes the one that
 * moves. Internal_PlayAction builds a TransformEasingToggle around m_startToggle, adds each
 * enabled ease, then sets the start toggle true. EaseComplete applies the exact final values when
 * the ease reports true. Non-blocking actions complete at once; blocking ones wait for the ease.
 */
using Mitosis;
using Mitosis.DecoratorMetaGame;
using UnityEngine;
using UnityEngine.AI;

public class MoveScaleRotateAction : BaseAction
{
    private GameObject startTargetGameObject;
    private GameObject endTargetGameObject;
    private GameObject targetObject;

    private TransformEasingToggle m_easeToggle;
    /// <summary>
    /// m_startToggle is replaced on every play, so each run begins from false.
    /// </summary>
    private BoolToggle m_startToggle = new BoolToggle(false);
    private bool isCharacterRotation;

    public MoveScaleRotateAction(DecoratorMetaSceneSequenceMoveScaleRotateActionModel data)
    {
        _data = data;

        // Any of these may be null: play completes at once without a target or end object, and the
        // start object is optional.
        targetObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
        startTargetGameObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.StartObjectKey);
        endTargetGameObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.EndObjectKey);
        
        // extra stuff for navmesh, to move transform on the parent and compensate child offset
        NavMeshAgent agent = targetObject != null ? targetObject.GetComponentInChildren<NavMeshAgent>() : null;
        if (agent != null)
        {
            // The root is zeroed so that later moves, applied to the agent's own object, are not
            // shifted by the root's position.
            targetObject.transform.position = Vector3.zero;
            targetObject = agent.gameObject;
            isCharacterRotation = true;
        }
    }

    public override void Internal_PlayAction()
    {
        base.Internal_PlayAction();
        DecoratorMetaSceneSequenceMoveScaleRotateActionModel moveScaleRotateData = _data as DecoratorMetaSceneSequenceMoveScaleRotateActionModel;

        if (endTargetGameObject == null || targetObject == null)
        {
            OnActionComplete();
            return;
        }

        m_startToggle = new BoolToggle(false);

        m_easeToggle = new TransformEasingToggle(targetObject.transform, moveScaleRotateData.Duration, moveScaleRotateData.EaseType, m_startToggle);
        // The snap to the start object happens only when an ease follows; with no duration,
        // SetToFinalPosition sets the result directly.
        if(startTargetGameObject && moveScaleRotateData.Duration > 0)
        {
            targetObject.transform.SetPositionAndRotation(startTargetGameObject.transform.position, startTargetGameObject.transform.rotation);
        }

        if (moveScaleRotateData.Duration > 0)
        {
            if (moveScaleRotateData.ShouldMove)
            {
                m_easeToggle.EaseWorldPosition(endTargetGameObject.transform.position);
            }

            if (moveScaleRotateData.ShouldRotate)
            {
                if (moveScaleRotateData.LookAtRotate && isCharacterRotation)
                {
                    // Worked example: with the mover at height 0 and the end at (3, 2, 4), the aim
                    // point is (3, 0, 4), so LookAt gives a facing that turns only around the
                    // vertical axis.
                    var lookAtTempGO = new GameObject();
                    lookAtTempGO.transform.SetPositionAndRotation(targetObject.transform.position, targetObject.transform.rotation);

                    var target = new Vector3(endTargetGameObject.transform.position.x, targetObject.transform.position.y, endTargetGameObject.transform.position.z);
                    lookAtTempGO.transform.LookAt(target);

                    m_easeToggle.EaseWorldRotation(lookAtTempGO.transform.rotation);
                }
                else
                {
                    m_easeToggle.EaseWorldRotation(endTargetGameObject.transform.rotation);
                }
            }

            if (moveScaleRotateData.ShouldScale)
            {
                m_easeToggle.EaseScale(endTargetGameObject.transform.localScale);
            }

            m_easeToggle.ChangedEvent += EaseComplete;
            m_startToggle.SetValue(true);
        }
        else
        {
            SetToFinalPosition();
        }

        // A zero duration has no ease to wait for, so it completes here even when the action is
        // blocking. A positive duration that blocks leaves completion to EaseComplete.
        if (moveScaleRotateData.Duration <= 0 || !moveScaleRotateData.isBlocking)
        {
            OnActionComplete();
        }
    }

    private void EaseComplete(Toggle obj)
    {
        // Changes back to false are ignored; only the ease reporting true ends the move.
        if (!obj.Value)
        {
            return;
        }

        SetToFinalPosition();

        // Non-blocking actions already completed in Internal_PlayAction, so only blocking actions
        // complete here.
        if(_data.isBlocking)
        {
            OnActionComplete();
        }
    }

    private void SetToFinalPosition()
    {
        DecoratorMetaSceneSequenceMoveScaleRotateActionModel moveScaleRotateData = _data as DecoratorMetaSceneSequenceMoveScaleRotateActionModel;
        if (endTargetGameObject != null && targetObject != null)
        {
            // Each component keeps the target's current value when its flag is off.
            Vector3 position = (moveScaleRotateData.ShouldMove) ? endTargetGameObject.transform.position : targetObject.transform.position;
            Vector3 scale = (moveScaleRotateData.ShouldScale) ? endTargetGameObject.transform.localScale : targetObject.transform.localScale;
            Quaternion rotation = (moveScaleRotateData.ShouldRotate) ? endTargetGameObject.transform.rotation : targetObject.transform.rotation;

            // Here LookAtRotate alone decides, without regard to isCharacterRotation or
            // ShouldRotate, and its flattened facing replaces any rotation chosen above.
            if(moveScaleRotateData.LookAtRotate)
            {
                var lookAtTempGO = new GameObject();
                lookAtTempGO.transform.SetPositionAndRotation(targetObject.transform.position, targetObject.transform.rotation);

                var target = new Vector3(endTargetGameObject.transform.position.x, targetObject.transform.position.y, endTargetGameObject.transform.position.z);
                lookAtTempGO.transform.LookAt(target);

                rotation = lookAtTempGO.transform.rotation;
            }

            targetObject.transform.SetPositionAndRotation(position, rotation);
            targetObject.transform.localScale = scale;

            NavMeshAgent agent = targetObject.gameObject.GetComponent<NavMeshAgent>();
            // Warp moves the agent itself as well, so its navmesh position matches the transform
            // that was just set.
            if(agent && moveScaleRotateData.ShouldMove)
            {
                agent.Warp(position);
            }
        }
    }

    /// <summary>
    /// Replaces the end object taken from the factory; later plays and final snaps use the new one.
    /// </summary>
    public void SetEndTargetObject(GameObject endObject)
    {
        endTargetGameObject = endObject;
    }

    public override void OnActionComplete()
    {
        base.OnActionComplete();
    }
}
