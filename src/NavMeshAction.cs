/*
 * Walks a scene character's NavMeshAgent to a destination object and completes when that
 * destination's CheckpointHandler reports arrival. Target and destination come from the asset
 * factory at construction. Playing applies the model's speed when it is positive, sets the run
 * flag, subscribes to the checkpoint event and sets the agent's destination. The action completes
 * at once if any part is missing or the agent is not active on the navmesh. Completion restores
 * the agent's prior speed, turns running off and unsubscribes.
 */
using UnityEngine;
using UnityEngine.AI;
using Mitosis.DecoratorMetaGame;

// can just be used for existing characters in scene and not instantiated prefab
// because do guarantee the meta anchor will be ready to reference
public class NavMeshAction : BaseAction
{
    private GameObject _target;
    private GameObject _destination;
    private NavMeshAgent _agent;
    private LocomotionPlayer _locomotionPlayer;
    private bool _allowRun;
    private float _speed;
    private float _startSpeed = 1.0f;
    private CheckpointHandler _handler;

    public NavMeshAction(DecoratorMetaSceneSequenceNavMeshActionModel data)
    {
        _data = data;

        _target = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
        _destination = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.DestinationObjectKey);

        _allowRun = data.ShouldRun;
        _speed = data.Speed;
    }

    public override void Internal_PlayAction()
    {
        if(_target != null)
        {
            // Passing true also finds an agent on an inactive child; such an agent is then turned
            // away by the isActiveAndEnabled check below.
            _agent = _target.GetComponentInChildren<NavMeshAgent>(true);
            _locomotionPlayer = _target.GetComponentInChildren<LocomotionPlayer>();

            if(_agent != null)
            {
                _startSpeed = _agent.speed;
                // A speed of zero or less keeps the agent's own speed.
                if(_speed > 0)
                {
                    _agent.speed = _speed;
                }
            }
        }

        if(_destination != null)
        {
            _handler = _destination.GetComponent<CheckpointHandler>();
        }

        // Even this early exit runs the override, so a speed already changed above is put back.
        if (_target == null || _destination == null || _agent == null || _handler == null)
        {
            OnActionComplete();
            return;
        }

        if (!_agent.isOnNavMesh || !_agent.isActiveAndEnabled)
        {
            OnActionComplete();
            return;
        }

        if(_locomotionPlayer != null)
        {
            _locomotionPlayer.AllowRunning = _allowRun;
        }

        GetToggle().SetValue(false);
        AddCheckPointHandlerEvent(_handler);
        _agent.SetDestination(_destination.transform.position);
    }

    public void AddCheckPointHandlerEvent(CheckpointHandler handler)
    {
        if(handler != null)
        {
            // CheckpointHandler can fire on every physics step while the agent waits, so
            // OnActionComplete removes this handler to stop repeated completions.
            handler.OnCheckpointReached += OnReached;
        }
    }

    public void RemoveCheckPointHandlerEvent(CheckpointHandler handler)
    {
        if(handler != null)
        {
            handler.OnCheckpointReached -= OnReached;
        }
    }

    public void OnReached()
    {
        OnActionComplete();
    }

    public override void OnActionComplete()
    {
        if(_agent != null)
        {
            _agent.speed = _startSpeed;
        }

        if (_locomotionPlayer != null)
        {
            _locomotionPlayer.AllowRunning = false;
        }

        RemoveCheckPointHandlerEvent(_handler);
        base.OnActionComplete();
    }
}
