/*
 * Raises OnCheckpointReached on every physics step in which an active NavMeshAgent on the navmesh
 * stays inside this object's trigger while stopped, with a complete path and at most 0.01 left to
 * travel. Initialize adds the small trigger sphere that these stay messages depend on.
 */
using UnityEngine;
using UnityEngine.AI;
using Mitosis.DecoratorMetaGame;
using System;

public class CheckpointHandler : MonoBehaviour
{
    public event Action OnCheckpointReached;
    public AnchorModel.CheckpointType _checkPointType;

    public void Initialize()
    {
        var collider = gameObject.AddComponent<SphereCollider>();
        collider.radius = 0.25f;
        collider.isTrigger = true;
    }

    private void OnTriggerStay(Collider other)
    {
        NavMeshAgent agent = other.gameObject.GetComponent<NavMeshAgent>();
        if(agent != null && agent.isActiveAndEnabled && agent.isOnNavMesh)
        {
            float distance = agent.remainingDistance;
            // These conditions are checked on every stay, so listeners can receive the event many
            // times unless they unsubscribe.
            if (agent.isStopped && agent.pathStatus == NavMeshPathStatus.PathComplete && distance <= 0.01f)
            {
                if (OnCheckpointReached != null)
                {
                    OnCheckpointReached();
                }
            }
        }
    }
}
