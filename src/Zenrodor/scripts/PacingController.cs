using UnityEngine;
using UnityEngine.AI;
using System.Collections; // Required for Coroutines

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(Animator))]
public class PacingController : MonoBehaviour
{
    [Header("Patrol Settings")]
    public Transform[] patrolPoints; // Drag your two target objects here
    public float pauseDuration = 3f; // How long Macbeth stops to "think"

    [Header("Movement Speed")]
    public float walkSpeed = 0.5f; // "Slowly reening back and forth"

    private NavMeshAgent agent;
    private Animator animator;
    /// <summary>
    /// GoToNextPoint increments before use, so the first destination is patrolPoints[1], or index 0
    /// when there is a single point.
    /// </summary>
    private int currentPatrolIndex = 0;
    private bool isWaiting = false;
    private bool isPacingActive = true;

    void Start()
    {
        // walkSpeed reaches the agent only here, so later changes to it do not alter the speed.
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();

        // Configure NavMeshAgent for realistic walking
        agent.speed = walkSpeed;
        agent.autoBraking = true; // Slows down before hitting the point
        
        // Start the first move
        GoToNextPoint();
    }

    void Update()
    {
        // Update Animator with current speed so it transitions from Idle -> Walk
        // agent.velocity.magnitude gives us the actual speed in m/s
        animator.SetFloat("Speed", agent.velocity.magnitude);

        // Check if we have reached the destination and are not currently paused
        if (isPacingActive && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
        {
            // Without this guard a new pause would start every frame while the agent stays within
            // stopping distance.
            if (!isWaiting)
            {
                StartCoroutine(WaitAtPoint());
            }
        }
    }

    /// <summary>
    /// Pacing never resumes afterwards, because nothing sets isPacingActive back to true.
    /// finalDestination must be non-null.
    /// </summary>
    public void GoToFinalPosition(Transform finalDestination)
    {
        // 1. Stop the pacing behavior
        isPacingActive = false;

        // 2. Stop the "Wait" coroutine if it happens to be running
        if (isWaiting)
        {
            // This stops every coroutine on this component, not only WaitAtPoint.
            StopAllCoroutines();
            isWaiting = false;
        }

        // 3. Resume agent movement (in case it was stopped while waiting)
        agent.isStopped = false;

        // 4. Set the new target
        agent.destination = finalDestination.position;
    }

    IEnumerator WaitAtPoint()
    {
        isWaiting = true;
        agent.isStopped = true; // Stop movement so he doesn't drift
        
        // We do NOT change the 'Speed' parameter here. 
        // This keeps Macbeth in 'Walk' state, giving the illusion he is still walking slowly.
        
        yield return new WaitForSeconds(pauseDuration);

        // If we are still allowed to pace (we haven't been told to leave), continue
        if (isPacingActive)
        {
            agent.isStopped = false;
            GoToNextPoint();
        }
        
        isWaiting = false;
    }

    void GoToNextPoint()
    {
        // With an empty array the destination stays where it was, and the modulo below is never
        // reached with zero.
        if (patrolPoints.Length == 0) return;

        // 1. "Find Target" logic: Cycle to the next point
        currentPatrolIndex = (currentPatrolIndex + 1) % patrolPoints.Length;
        
        // 2. "Do Step" logic: Set destination to the target's position
        agent.destination = patrolPoints[currentPatrolIndex].position;
    }
}
