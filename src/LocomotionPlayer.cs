/*
 * Drives a NavMeshAgent character whose transform is moved by this script, not by the agent, and
 * feeds the Animator from the agent's motion. Start runs for the object's lifetime as a loop that
 * checks for an off-mesh link each frame. It hands each link to the traversal coroutine chosen by
 * method, then snaps to the link end and completes the link. Update turns the gap between the
 * agent's simulated position and the transform into a smoothed local velocity for the animator
 * parameters. OnAnimatorMove copies the agent's nextPosition onto the transform, or snaps to the
 * destination once it is reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(Animator))]
public class LocomotionPlayer : MonoBehaviour
{
    private Animator anim;
    private NavMeshAgent agent;
    public bool AllowRunning;

    private Vector2 smoothDeltaPosition = Vector2.zero;
    private Vector2 velocity = Vector2.zero;

    public OffMeshLinkMoveMethod method = OffMeshLinkMoveMethod.Parabola;
    public AnimationCurve curve = new AnimationCurve();
    public float jumpDuration = 0.5f;
    public float jumpHeight = 0.87f;
    public float jumpDistance = 1;
    public float jumpDelay = 0.5f;
    public float landing = 0.5f;

    IEnumerator Start()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        // With updatePosition off, the agent only simulates and the transform follows it here and
        // in the traversal coroutines. With autoTraverseOffMeshLink off, the agent halts at each
        // link until this loop calls CompleteOffMeshLink.
        agent.updatePosition = false;
        agent.autoTraverseOffMeshLink = false;

        while (true)
        {
            if (agent.isOnOffMeshLink)
            {
                // If method matches none of the three branches, no traversal runs and the agent is
                // placed straight at the link end below.
                if (method == OffMeshLinkMoveMethod.NormalSpeed)
                {
                    anim.SetTrigger("Jump");
                    yield return StartCoroutine(NormalSpeed(agent, this.jumpDelay));
                }
                else if (method == OffMeshLinkMoveMethod.Parabola)
                {
                    anim.SetTrigger("Jump");
                    yield return StartCoroutine(Parabola(agent, jumpHeight, jumpDuration, this.jumpDelay, this.landing));
                }
                else if (method == OffMeshLinkMoveMethod.Curve)
                {
                    anim.SetTrigger("Jump");
                    yield return StartCoroutine(Curve(agent, jumpDuration, this.jumpDelay));
                }
                // Snapping to the link end puts the transform exactly there, whatever the
                // coroutine's last step left, before CompleteOffMeshLink lets the agent resume its
                // path.
                agent.nextPosition = agent.currentOffMeshLinkData.endPos;
                agent.transform.position = agent.nextPosition;
                agent.CompleteOffMeshLink();
            }

            // Yielding null waits one frame, so the link check runs once per frame.
            yield return null;
        }
    }

    void Update()
    {
        if (agent.isOnNavMesh && !agent.isOnOffMeshLink && !agent.isStopped)
        {
            // Offset from the transform to the point the agent's simulation has reached this
            // frame.
            Vector3 worldDeltaPosition = agent.nextPosition - transform.position;

            // Projecting onto the transform's right and forward axes gives the offset in local
            // space: x is sideways, y is forward.
            float dx = Vector3.Dot(transform.right, worldDeltaPosition);
            float dy = Vector3.Dot(transform.forward, worldDeltaPosition);
            Vector2 deltaPosition = new Vector2(dx, dy);

            // The smoothing factor is deltaTime/0.15, capped at 1. At 60 fps (deltaTime about
            // 0.0167) each frame moves about 11% of the way toward the new delta. Any frame longer
            // than 0.15 s jumps straight to it.
            float smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
            this.smoothDeltaPosition = Vector2.Lerp(this.smoothDeltaPosition, deltaPosition, smooth);

            // Guards against dividing by a near-zero frame time; velocity then keeps its previous
            // value.
            if (Time.deltaTime > 1e-5f)
            {
                this.velocity = this.smoothDeltaPosition / Time.deltaTime;
            }

            // Moving requires a smoothed speed above 0.5 units per second and more than one agent
            // radius of path left.
            bool shouldMove = velocity.magnitude > 0.5f && agent.remainingDistance > agent.radius;

            this.anim.SetBool("move", shouldMove);
        }

        // These run every frame even when the block above is skipped, such as on an off-mesh link.
        // The velocity parameter uses the agent's own velocity, not the smoothed one.
        this.anim.SetBool("ShouldRun", this.AllowRunning);
        this.anim.SetFloat("velocity", this.agent.velocity.magnitude);
    }

    /// <summary>
    /// Defining OnAnimatorMove means root motion is not applied automatically; the transform is
    /// placed from the agent instead.
    /// </summary>
    void OnAnimatorMove()
    {
        if (agent != null && !agent.isOnOffMeshLink && agent.isOnNavMesh)
        {
            // Within the stopping distance while a path is still pending, neither branch runs, so
            // the transform stays where it is that frame.
            float remainingDistance = agent.remainingDistance;
            if (remainingDistance > agent.stoppingDistance)
            {
                // We still have a path
                agent.isStopped = false;
                transform.position = agent.nextPosition;
            }
            else if(!agent.pathPending)
            {
                // We have reached the end.  Cease all movement
                agent.isStopped = true;
                agent.acceleration = float.MaxValue;
                transform.position = agent.destination;
            }
        }
    }

    /// <summary>
    /// Waits jumpDelay seconds, then moves the transform in a straight line toward the link end at
    /// the agent's speed. Adding baseOffset to endPos keeps the transform at the agent's standing
    /// height. The loop ends once MoveTowards lands exactly on endPos, which happens on the step
    /// that comes within one frame's travel.
    /// </summary>
    IEnumerator NormalSpeed(NavMeshAgent agent, float jumpDelay)
    {
        OffMeshLinkData data = agent.currentOffMeshLinkData;
        Vector3 endPos = data.endPos + Vector3.up * agent.baseOffset;

        float delayTime = 0;
        while(delayTime < jumpDelay)
        {
            delayTime += Time.deltaTime;
            yield return null;
        }

        while (agent.transform.position != endPos)
        {
            agent.transform.position = Vector3.MoveTowards(agent.transform.position, endPos, agent.speed * Time.deltaTime);
            // Keeps the agent's simulated position in step with the manually moved transform.
            agent.nextPosition = this.transform.position;
            yield return null;
        }
    }

    /// <summary>
    /// Waits delay seconds, then moves from start to end along a straight line with a vertical arc
    /// added, over duration seconds. It then waits landing seconds, so Start completes the link
    /// only after that extra wait.
    /// </summary>
    IEnumerator Parabola(NavMeshAgent agent, float height, float duration, float delay, float landing)
    {
        OffMeshLinkData data = agent.currentOffMeshLinkData;
        Vector3 startPos = agent.transform.position;
        Vector3 endPos = data.endPos + Vector3.up * agent.baseOffset;

        float delayTime = 0;
        while(delayTime < delay)
        {
            delayTime += Time.deltaTime;
            yield return null;
        }

        float normalizedTime = 0.0f;
        while (normalizedTime < 1.0f)
        {
            // 4h(t - t²) is 0 at t=0 and t=1 and peaks at h when t=0.5. For example, height 0.87
            // at t=0.5 gives 4 × 0.87 × 0.25 = 0.87.
            float yOffset = height * 4.0f * (normalizedTime - normalizedTime * normalizedTime);
            this.transform.position = Vector3.Lerp(startPos, endPos, normalizedTime) + yOffset * Vector3.up;
            // normalizedTime is advanced after positioning, so the last frame drawn is just short
            // of 1; Start's snap to the link end covers the rest.
            normalizedTime += Time.deltaTime / duration;
            agent.nextPosition = this.transform.position;
            yield return null;
        }

        float landingTime = 0;
        while(landingTime < landing)
        {
            landingTime += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Same straight-line timing as Parabola, but the vertical offset is read from curve at the
    /// normalized time, so the curve's keys over 0 to 1 shape the jump. There is no landing wait.
    /// </summary>
    IEnumerator Curve(NavMeshAgent agent, float duration, float delay)
    {
        OffMeshLinkData data = agent.currentOffMeshLinkData;
        Vector3 startPos = agent.transform.position;
        Vector3 endPos = data.endPos + Vector3.up * agent.baseOffset;

        float delayTime = 0;
        while(delayTime < delay)
        {
            delayTime += Time.deltaTime;
            yield return null;
        }

        float normalizedTime = 0.0f;
        while (normalizedTime < 1.0f)
        {
            float yOffset = curve.Evaluate(normalizedTime);
            agent.transform.position = Vector3.Lerp(startPos, endPos, normalizedTime) + yOffset * Vector3.up;
            normalizedTime += Time.deltaTime / duration;
            agent.nextPosition = this.transform.position;
            yield return null;
        }
    }
}
