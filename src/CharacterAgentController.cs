/*
 * Moves this object's NavMeshAgent to the collider point under a left click, raycast from the main
 * camera up to 100 units; the agent is looked up once in Start.
 */
using UnityEngine;
using UnityEngine.AI;

public class CharacterAgentController : MonoBehaviour
{
    private NavMeshAgent agent;

    private void Start()
    {
        agent = GetComponent<NavMeshAgent>();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0)) // Detect left mouse click
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit, 100))
            {
                // Set the destination to the clicked point
                agent.SetDestination(hit.point);
            }
        }
    }
}
