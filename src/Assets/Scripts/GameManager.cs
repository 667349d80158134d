using UnityEngine;
using System.Collections;
using UnityEngine.AI;

/// <summary>
/// Main controller for a single game scene. It orchestrates the switch
/// between the opening cinematic and the main gameplay mode.
/// </summary>
public class GameManager : MonoBehaviour
{
    // --- INSPECTOR FIELDS ---
    [Header("Core Components")]
    [Tooltip("Drag the GameObject that has the Transcriber script on it.")]
    public Transcriber transcriber;
    [Tooltip("Drag the Macbeth character GameObject here.")]
    public GameObject macbethObject;
    
    [Header("Scene Configuration")]
    public string characterName;
    [Tooltip("The total duration of the opening cinematic, should match the audio excerpt length.")]
    public float cinematicDuration = 33f;

    [Header("Cinematic Components")]
    [Tooltip("Assign the Main Camera, which should have the CameraSwoopController script on it.")]
    public CameraSwoopController cameraSwoopController;
    [Tooltip("The spot where Macbeth should stand at the end of the cinematic.")]
    public Transform macbethFinalInteractionPoint;

    [Header("UI GameObjects to Control")]
    [Tooltip("The parent GameObject for the emotion/state slider.")]
    public GameObject emotionSliderObject;
    [Tooltip("A UI element with that allows users to skip the cinematic.")]
    public GameObject skipPromptObject;
    [Tooltip("The component for the report button.")]
    public GameObject reportButton;
    [Tooltip("The component for the reset button.")]
    public GameObject resetButton;
    [Tooltip("The component for dialogue responses.")]
    public GameObject dialogueResponseText;
    [Tooltip("The component for the user's transcribed text.")]
    public GameObject userTranscriptionText;
    [Tooltip("The button to quit the game.")]
    public GameObject quitButton;

    // --- PRIVATE STATE VARIABLES ---
    private bool isCutscenePlaying = false;
    /// <summary>
    /// Kept so SkipCinematic can stop it. Otherwise this coroutine would still reach
    /// FinalizeCinematicSequence and call StartGameplay a second time after a skip.
    /// </summary>
    private Coroutine openingCinematicCoroutine = null;
    private PacingController macbethPacing;
    private NavMeshAgent macbethAgent;
    private Animator macbethAnimator;

    /// <summary>
    /// All UI fields and transcriber are used without null checks here and in StartGameplay, so
    /// every scene must assign them. macbethObject must be assigned too.
    /// </summary>
    void Start()
    {
        // 1. Get component references from Macbeth
        macbethPacing = macbethObject.GetComponent<PacingController>();
        macbethAgent = macbethObject.GetComponent<NavMeshAgent>();
        macbethAnimator = macbethObject.GetComponent<Animator>();

        // 2. Deactivate all interactive UI initially to prevent accidental input
        emotionSliderObject.SetActive(false);
        reportButton.SetActive(false);
        resetButton.SetActive(false);
        dialogueResponseText.SetActive(false);
        userTranscriptionText.SetActive(false);
        transcriber.enabled = false;
        quitButton.SetActive(false);
        
        // 3. Determine which mode to start in.
        if (characterName == "Macbeth")
        {
            // ---- Start in CUTSCENE mode ----
            if (macbethPacing != null) macbethPacing.enabled = true;
            if (skipPromptObject != null) skipPromptObject.SetActive(true);
            isCutscenePlaying = true;
            // Any other characterName, including an unset one, skips the cinematic and goes
            // straight to gameplay.
            openingCinematicCoroutine = StartCoroutine(RunOpeningCinematic());
        }
        else
        {
            // ---- Start directly in gameplay for other scenes ----
            StartGameplay();
        }
    }

    /// <summary>
    /// isCutscenePlaying is cleared in StartGameplay, so key presses after the cinematic do nothing
    /// here.
    /// </summary>
    void Update()
    {
        // If we are in cutscene mode, listen for input to skip the cinematic.
        if (isCutscenePlaying && Input.anyKeyDown)
        {
            SkipCinematic();
        }
    }

    IEnumerator RunOpeningCinematic()
    {
        // Start the narration excerpt.
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlayNarration(AudioManager.instance.sceneExcerptClip);
        }
        
        // Start the camera swoop.
        if (cameraSwoopController != null)
        {
            cameraSwoopController.BeginSwoop();
        }

        // Wait for the duration of the cinematic.
        yield return new WaitForSeconds(cinematicDuration);
        
        // The cinematic has finished running its course. Now, add the final touches.
        yield return FinalizeCinematicSequence();
    }

    /// <summary>
    /// pathPending is checked first because remainingDistance is not meaningful while the path is
    /// still being computed. Without it the loop could end on its first frame.
    /// </summary>
    IEnumerator FinalizeCinematicSequence()
    {
        // --- Walk Macbeth to his final spot ---
        if (macbethPacing != null && macbethFinalInteractionPoint != null)
        {
            macbethPacing.GoToFinalPosition(macbethFinalInteractionPoint);
        }

        // Wait until he has arrived at his destination
        while (macbethAgent.pathPending || macbethAgent.remainingDistance > macbethAgent.stoppingDistance)
        {
            yield return null;
        }

        // --- Final Handback ---
        macbethAgent.enabled = false;
        // The agent is switched off before the turn so it cannot steer or rotate Macbeth during
        // the scripted turn. Pacing goes off for the same reason.
        if (macbethPacing != null) macbethPacing.enabled = false;
        // Speed 0 drops the animator back to its idle state after the walk.
        if (macbethAnimator != null) macbethAnimator.SetFloat("Speed", 0);

        // Macbeth turns to face the camera's final spot over 0.75 s.
        Transform lookTarget = cameraSwoopController.endPoint;
        yield return TurnTowards(macbethObject.transform, lookTarget, 0.75f); 

        // Now, switch to gameplay mode.
        StartGameplay();
    }

    /// <summary>
    /// Rotates only around the vertical axis and blends linearly by time. With duration 0.75 and
    /// timer 0.375, the rotation is halfway. A duration of zero or less skips the loop and snaps at
    /// once.
    /// </summary>
    IEnumerator TurnTowards(Transform transformToRotate, Transform target, float duration)
    {
        float timer = 0f;
        Quaternion startRotation = transformToRotate.rotation;
        // Calculate the target rotation, keeping it on the horizontal plane
        Vector3 direction = (target.position - transformToRotate.position).normalized;
        // y is zeroed after normalizing, so the vector can be shorter than unit length.
        // LookRotation only uses its direction.
        direction.y = 0; // Keep him level, ignore the camera's height offset
        Quaternion lookRotation = Quaternion.LookRotation(direction);

        while (timer < duration)
        {
            transformToRotate.rotation = Quaternion.Slerp(startRotation, lookRotation, timer / duration);
            timer += Time.deltaTime;
            yield return null;
        }
        // The last loop frame ends with timer/duration below 1, so the exact final rotation is set
        // here.
        transformToRotate.rotation = lookRotation; // Ensure it's perfectly aligned at the end
    }

    /// <summary>
    /// Enables all the interactive systems and hands control to the user.
    /// </summary>
    public void StartGameplay()
    {
        // Only the cinematic path shows the skip prompt, so only that path needs to hide it.
        if (isCutscenePlaying)
        {
            isCutscenePlaying = false;
            if (skipPromptObject != null) skipPromptObject.SetActive(false);
        }
        
        Debug.Log("GameManager: Switching to Gameplay Mode.");

        // Activate all the player-facing UI and interaction components.
        emotionSliderObject.SetActive(true);
        reportButton.SetActive(true);
        dialogueResponseText.SetActive(true);
        userTranscriptionText.SetActive(true);
        quitButton.SetActive(true);
        transcriber.enabled = true;

        // Ensure pacing components are OFF in gameplay mode.
        if (macbethPacing != null) macbethPacing.enabled = false;
        
        // IMPORTANT: Re-enable root motion for Macbeth now that pacing is off.
        if (macbethAnimator != null) macbethAnimator.applyRootMotion = true;
    }

    /// <summary>
    /// Skips the cinematic and snaps everything to its end state.
    /// </summary>
    public void SkipCinematic()
    {
        // Also stops a second skip once gameplay has started.
        if (!isCutscenePlaying) return; // Don't allow skipping if it's not playing

        Debug.Log("Skipping opening cinematic...");
        
        if (openingCinematicCoroutine != null)
        {
            // Stopping the coroutine prevents FinalizeCinematicSequence from running later and
            // moving Macbeth again.
            StopCoroutine(openingCinematicCoroutine);
        }
        if (AudioManager.instance != null)
        {
            AudioManager.instance.StopNarration();
        }

        if (cameraSwoopController != null)
        {
            cameraSwoopController.StopAndGoToEnd();
        }

        // ---- Immediately snap Macbeth to his final pose and orientation ----
        if (macbethPacing != null) macbethPacing.enabled = false;
        macbethAgent.enabled = false; // Disable NavMeshAgent to allow instant repositioning
        
        // Snap Macbeth to his final interaction point and aim him at the camera
        macbethObject.transform.position = macbethFinalInteractionPoint.position;
        
        // Same yaw-only facing as TurnTowards, applied instantly instead of over time.
        Vector3 lookDirection = (cameraSwoopController.endPoint.position - macbethObject.transform.position).normalized;
        lookDirection.y = 0; // Keep him level
        macbethObject.transform.rotation = Quaternion.LookRotation(lookDirection);

        if (macbethAnimator != null)
        {
            macbethAnimator.SetFloat("Speed", 0);
        }

        // ---- Manually ensure this is set for gameplay ----
        if (macbethAnimator != null) macbethAnimator.applyRootMotion = true;
        
        // Now, switch to gameplay mode.
        StartGameplay();
    }
}
