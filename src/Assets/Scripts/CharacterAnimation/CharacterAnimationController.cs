/*
 * Drives one Animator by writing clips from a CharacterAnimationConfig into placeholder states of
 * an AnimatorOverrideController at runtime. Each clip is chosen by the current emotional and
 * stance state. The entry points that start a coroutine first stop the one held in
 * currentSequence, so only one coroutine issues crossfades at a time: an endless idle loop, a
 * repeating thinking clip, a one-shot special clip, or a receive-then-response sequence that
 * restarts idle when it ends. Walking starts directly, without a coroutine. Every clip goes
 * through a Play*Clip helper that alternates between the A and B states of its group, crossfades
 * to the state it wrote, and asks FootGroundingSystem for drift correction. Awake must build the
 * override controller before any clip can play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CharacterAnimation
{
    /// <summary>
    /// The Animator's controller must contain states named Idle_A, Idle_B, Action_A, Action_B,
    /// Walk, Other_A and Other_B on layer 0, because the playback helpers crossfade to those names
    /// directly.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class CharacterAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Every clip lookup and the crossfade duration come from this asset. Start does not begin
        /// the idle loop when it is missing or when its IsValid check fails.
        /// </summary>
        [Header("Configuration")]
        [Tooltip("The animation configuration containing all animation pools")]
        [SerializeField] private CharacterAnimationConfig config;

        /// <summary>
        /// Optional. Awake looks it up on the same GameObject when it is unassigned, and each
        /// playback step skips drift correction while it is still null.
        /// </summary>
        [Header("Systems")]
        [Tooltip("Required for drift correction during transitions")]
        [SerializeField] private FootGroundingSystem footGrounding;

        /// <summary>
        /// Only the names of these clips are used, as keys into the override controller, so each
        /// must be the clip the matching state holds in the base controller.
        /// </summary>
        [Header("Placeholder Clips (Must match Animator Controller)")]
        [Tooltip("Placeholder clip assigned to Idle_A state in Animator Controller")]
        [SerializeField] private AnimationClip placeholderIdleA;
        
        [Tooltip("Placeholder clip assigned to Idle_B state in Animator Controller")]
        [SerializeField] private AnimationClip placeholderIdleB;
        
        [Tooltip("Placeholder clip assigned to Action_A state in Animator Controller")]
        [SerializeField] private AnimationClip placeholderActionA;
        
        [Tooltip("Placeholder clip assigned to Action_B state in Animator Controller")]
        [SerializeField] private AnimationClip placeholderActionB;
        
        /// <summary>
        /// Walk has a single slot, so PlayWalkClip overwrites it in place instead of alternating.
        /// </summary>
        [Tooltip("Placeholder clip assigned to Walk state in Animator Controller")]
        [SerializeField] private AnimationClip placeholderWalk;
        
        [Tooltip("Placeholder clip assigned to Other_A state in Animator Controller")]
        [SerializeField] private AnimationClip placeholderOtherA;
        
        [Tooltip("Placeholder clip assigned to Other_B state in Animator Controller")]
        [SerializeField] private AnimationClip placeholderOtherB;

        /// <summary>
        /// These are serialized so they can be set in the Inspector. Lookups read them each time a
        /// clip is chosen, so a change takes effect at the next clip, not partway through the
        /// current one.
        /// </summary>
        [Header("Current State")]
        [SerializeField] private EmotionalState currentEmotionalState = EmotionalState.Calm;
        [SerializeField] private StanceState currentStanceState = StanceState.Defensive;

        // Components
        private Animator animator;
        /// <summary>
        /// Wraps the Animator's original controller and replaces it in Awake. It stays null if the
        /// Animator had no controller, and every Play*Clip helper then returns without playing.
        /// </summary>
        private AnimatorOverrideController overrideController;
        
        // State tracking
        private AnimationState currentAnimationState = AnimationState.Idle;
        /// <summary>
        /// Handle of the coroutine currently driving playback. Entry points that start a coroutine
        /// stop this one first, so a new request interrupts the old one instead of queueing behind
        /// it.
        /// </summary>
        private Coroutine currentSequence;
        /// <summary>
        /// True while a thinking, special or receive/response coroutine runs. It is cleared when
        /// that coroutine finishes and also by StartIdleLoop and StartWalk, so idling and walking
        /// never count as a sequence.
        /// </summary>
        private bool isPlayingSequence = false;
        /// <summary>
        /// Loop condition of ThinkingLoopCoroutine, checked only between clips. Clearing it alone
        /// would let the current thinking clip finish, which is why the stop paths also replace the
        /// coroutine.
        /// </summary>
        private bool isThinkingLoopActive = false;
        /// <summary>
        /// Each flag selects the slot the next clip is written into, and its Play*Clip helper flips
        /// it after playing. Example: the first idle clip goes to Idle_A, the next to Idle_B while
        /// Idle_A is still fading out, and the third back to Idle_A.
        /// </summary>
        private bool useIdleA = true; // Toggle between Idle_A and Idle_B
        private bool useActionA = true; // Toggle between Action_A and Action_B
        private bool useOtherA = true; // Toggle between Other_A and Other_B

        // Events
        public event Action<AnimationState> OnAnimationStateChanged;
        /// <summary>
        /// Fired by the receive/response coroutines after phase 1, even when no receive clip was
        /// found. In that case it fires during the call that started the sequence, because nothing
        /// has yielded yet.
        /// </summary>
        public event Action OnReceiveComplete;
        /// <summary>
        /// Fired after the response phase. If no response clip was found it fires immediately,
        /// without any wait.
        /// </summary>
        public event Action OnResponseComplete;
        /// <summary>
        /// Fired by the receive/response and special sequences after IsPlayingSequence is already
        /// false and just before idle restarts. The thinking loop does not fire it.
        /// </summary>
        public event Action OnSequenceComplete;
        
        // Public properties
        public EmotionalState CurrentEmotionalState { get => currentEmotionalState; set => currentEmotionalState = value; }
        public StanceState CurrentStanceState { get => currentStanceState; set => currentStanceState = value; }
        public AnimationState CurrentAnimationState => currentAnimationState;
        public bool IsPlayingSequence => isPlayingSequence;

        /// <summary>
        /// Builds the override controller here so it exists before any Start runs, including this
        /// component's own validation and idle loop.
        /// </summary>
        private void Awake()
        {
            animator = GetComponent<Animator>();
            SetupAnimatorOverride();

            // Auto-find systems if not assigned
            if (footGrounding == null)
                footGrounding = GetComponent<FootGroundingSystem>();
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, leaving the character with no
        /// idle loop. ValidatePlaceholders still logs every missing slot before it returns.
        /// </summary>
        private void Start()
        {
            if (config == null)
            {
                Debug.LogError("[CharacterAnimationController] No animation config assigned!");
                return;
            }

            if (!config.IsValid())
            {
                Debug.LogError("[CharacterAnimationController] Animation config is invalid!");
                return;
            }

            if (!ValidatePlaceholders())
            {
                Debug.LogError("[CharacterAnimationController] Placeholder clips not assigned!");
                return;
            }

            // Start with idle animations
            StartIdleLoop();
        }

        private void OnDestroy()
        {
            // Clean up any running coroutines
            StopAllCoroutines();
        }

        /// <summary>
        /// Sets up the AnimatorOverrideController for runtime clip swapping.
        /// </summary>
        private void SetupAnimatorOverride()
        {
            // Without a base controller there is nothing to override, so overrideController stays
            // null and later clip playback is skipped.
            if (animator.runtimeAnimatorController == null)
            {
                Debug.LogError("[CharacterAnimationController] Animator has no RuntimeAnimatorController assigned!");
                return;
            }

            // Create override controller
            overrideController = new AnimatorOverrideController(animator.runtimeAnimatorController);
            // From this point, writing a clip to overrideController[name] changes what the state
            // using that placeholder plays.
            animator.runtimeAnimatorController = overrideController;
        }

        /// <summary>
        /// Validates that all placeholder clips are assigned.
        /// </summary>
        private bool ValidatePlaceholders()
        {
            // All seven slots are checked instead of returning at the first gap, so every missing
            // one is logged in a single pass.
            bool isValid = true;
            
            if (placeholderIdleA == null)
            {
                Debug.LogError("[CharacterAnimationController] Placeholder Idle_A clip not assigned!");
                isValid = false;
            }
            
            if (placeholderIdleB == null)
            {
                Debug.LogError("[CharacterAnimationController] Placeholder Idle_B clip not assigned!");
                isValid = false;
            }
            
            if (placeholderActionA == null)
            {
                Debug.LogError("[CharacterAnimationController] Placeholder Action_A clip not assigned!");
                isValid = false;
            }
            
            if (placeholderActionB == null)
            {
                Debug.LogError("[CharacterAnimationController] Placeholder Action_B clip not assigned!");
                isValid = false;
            }
            
            if (placeholderWalk == null)
            {
                Debug.LogError("[CharacterAnimationController] Placeholder Walk clip not assigned!");
                isValid = false;
            }
            
            if (placeholderOtherA == null)
            {
                Debug.LogError("[CharacterAnimationController] Placeholder Other_A clip not assigned!");
                isValid = false;
            }
            
            if (placeholderOtherB == null)
            {
                Debug.LogError("[CharacterAnimationController] Placeholder Other_B clip not assigned!");
                isValid = false;
            }
            
            return isValid;
        }

        /// <summary>
        /// Sets the character's emotional and stance state.
        /// This will affect which animation subsets are selected.
        /// </summary>
        public void SetCharacterState(EmotionalState emotional, StanceState stance)
        {
            // Only stores the state and replays nothing. The current clip continues, and the next
            // lookup by a coroutine or entry point uses the new values.
            currentEmotionalState = emotional;
            currentStanceState = stance;
        }

        /// <summary>
        /// Starts the idle animation loop.
        /// </summary>
        public void StartIdleLoop()
        {
            if (currentSequence != null)
            {
                StopCoroutine(currentSequence);
            }
            // Cleared here because the stopped coroutine may have been a sequence that never
            // reached its own cleanup.
            isPlayingSequence = false;
            currentSequence = StartCoroutine(IdleLoopCoroutine());
        }

        /// <summary>
        /// Plays a random idle animation immediately.
        /// </summary>
        public void PlayRandomIdle()
        {
            // Does not stop currentSequence, so a running loop or sequence replaces this clip at
            // its next step.
            AnimationClip clip = config.GetIdleClip(currentEmotionalState, currentStanceState);
            if (clip != null)
            {
                PlayIdleClip(clip);
            }
        }

        /// <summary>
        /// Plays a Receive_Response sequence at the start of a response turn.
        /// This interrupts idle and plays the appropriate receive animation.
        /// </summary>
        public void PlayReceiveResponseSequence(string category, TransitionDirection direction, ResponseType responseType)
        {
            if (currentSequence != null)
            {
                StopCoroutine(currentSequence);
            }
            // The coroutine runs synchronously up to its first wait, so the Receive state is set
            // and the receive clip is already crossfading when this method returns.
            currentSequence = StartCoroutine(ReceiveResponseCoroutine(category, direction, responseType));
        }

        /// <summary>
        /// Plays a Receive_Response sequence using priority-based selection.
        /// </summary>
        /// <param name="stateChanges">The belief changes received.</param>
        /// <param name="responseType">The response type to play after the receive animation.</param>
        public void PlayReceiveResponseSequence(List<BeliefChangeEvent> stateChanges, ResponseType responseType)
        {
            if (currentSequence != null)
            {
                StopCoroutine(currentSequence);
            }
            // Unlike the other overload, the receive clip is chosen by the receive pool from the
            // list of belief changes rather than by a category string.
            currentSequence = StartCoroutine(ReceiveResponseWithPriorityCoroutine(stateChanges, responseType));
        }

        /// <summary>
        /// Starts continuous walking animation.
        /// </summary>
        public void StartWalk()
        {
            if (currentSequence != null)
            {
                StopCoroutine(currentSequence);
            }
            isPlayingSequence = false;
            
            // No coroutine replaces the stopped one, so nothing times the walk out. It stays the
            // active state until another entry point crossfades away.
            SetAnimationState(AnimationState.Walk);
            
            // The state is set to Walk before the clip lookup, so listeners see Walk even when no
            // clip comes back and nothing new plays.
            AnimationClip clip = config.GetWalkClip(currentEmotionalState, currentStanceState);
            if (clip != null)
            {
                PlayWalkClip(clip);
            }
        }

        /// <summary>
        /// Stops walking and returns to idle.
        /// </summary>
        public void StopWalk()
        {
            // Leaving the walk is the same as entering idle: the loop crossfades from Walk into
            // the next idle slot.
            StartIdleLoop();
        }

        /// <summary>
        /// Plays a special animation by category name.
        /// </summary>
        public void PlaySpecialAnimation(string categoryName)
        {
            if (currentSequence != null)
            {
                StopCoroutine(currentSequence);
            }
            currentSequence = StartCoroutine(SpecialAnimationCoroutine(categoryName));
        }

        /// <summary>
        /// Triggers thinking animation when awaiting API response.
        /// Loops the Thinking animation until StopThinkingAnimation is called.
        /// </summary>
        public void TriggerThinkingAnimation()
        {
            if (currentSequence != null)
            {
                StopCoroutine(currentSequence);
            }
            // Set before StartCoroutine because the coroutine checks the flag on its first pass,
            // before this method returns.
            isThinkingLoopActive = true;
            currentSequence = StartCoroutine(ThinkingLoopCoroutine());
        }

        /// <summary>
        /// Stops the thinking animation loop and returns to idle.
        /// </summary>
        public void StopThinkingAnimation()
        {
            // Clearing the flag is not enough on its own, because the loop checks it only between
            // clips. StartIdleLoop stops the coroutine at once.
            isThinkingLoopActive = false;
            StartIdleLoop();
        }

        /// <summary>
        /// Loops the Thinking animation until stopped.
        /// </summary>
        private IEnumerator ThinkingLoopCoroutine()
        {
            isPlayingSequence = true;
            SetAnimationState(AnimationState.Special);

            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;

            while (isThinkingLoopActive)
            {
                // The clip is looked up again on every pass, so a SetCharacterState call changes
                // the thinking variant at the next repeat.
                AnimationClip clip = config.GetSpecialClip("Thinking", currentEmotionalState, currentStanceState);
                
                if (clip != null)
                {
                    // Uses the Other_A/Other_B pair, so each repeat crossfades into the other slot
                    // instead of writing into the state that is playing.
                    PlayOtherClip(clip);

                    if (footGrounding != null)
                    {
                        footGrounding.TriggerDriftCorrection(fadeTime, clip.length);
                    }

                    // Wait for animation to complete, then loop
                    float animDuration = Mathf.Max(0f, clip.length - fadeTime);
                    // Waiting the clip length minus the fade starts the next crossfade so that it
                    // finishes as this clip ends. A 2.0 s clip with a 0.15 s fade waits 1.85 s,
                    // and a clip shorter than the fade waits 0 s.
                    yield return new WaitForSeconds(animDuration);
                }
                else
                {
                    Debug.LogWarning("[CharacterAnimationController] No thinking clip found");
                    // The fixed 0.5 s wait keeps the loop yielding when no clip exists, instead of
                    // spinning within one frame.
                    yield return new WaitForSeconds(0.5f);
                }
            }

            // Reached only when the flag was cleared while this coroutine was still running to its
            // next loop check.
            isPlayingSequence = false;
        }

        /// <summary>
        /// Triggers neutral animation when response fails to arrive.
        /// </summary>
        public void TriggerNeutralAnimation()
        {
            isThinkingLoopActive = false;
            // The 'Not Understand' category plays once through the special sequence, which then
            // returns to idle. PlaySpecialAnimation also stops the thinking coroutine.
            PlaySpecialAnimation("Not Understand");
        }

        /// <summary>
        /// Triggers the full receive response animation sequence.
        /// This plays when response data arrives.
        /// </summary>
        public void TriggerReceiveResponseAnimationSequence(
            EmotionalState emotionalState,
            StanceState stanceState,
            List<BeliefChangeEvent> beliefChanges,
            ResponseType responseType)
        {
            isThinkingLoopActive = false;
            // The state is applied before the sequence starts, so both the receive lookup and the
            // response lookup use the new emotional and stance values.
            SetCharacterState(emotionalState, stanceState);
            
            // Play receive animation using priority-based selection
            PlayReceiveResponseSequence(beliefChanges, responseType);
        }

        /// <summary>
        /// Coroutine for continuous idle animation loop.
        /// </summary>
        private IEnumerator IdleLoopCoroutine()
        {
            // The event fires only if the previous state was different, so restarting the idle
            // loop while already idle raises nothing.
            SetAnimationState(AnimationState.Idle);
            
            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;
            
            // Never ends on its own. It stops only through StopCoroutine on currentSequence or
            // through StopAllCoroutines.
            while (true)
            {
                // A fresh clip is chosen on every pass, so the idle variant and the
                // emotional/stance subset can change with each repeat.
                AnimationClip clip = config.GetIdleClip(currentEmotionalState, currentStanceState);
                if (clip != null)
                {
                    PlayIdleClip(clip);
                    
                    // Trigger drift correction during crossfade
                    if (footGrounding != null)
                    {
                        // Drift correction is requested once per clip, right after the crossfade
                        // starts, with the same fade time the helper used and the full clip
                        // length.
                        footGrounding.TriggerDriftCorrection(fadeTime, clip.length);
                    }
                    
                    // Wait for animation to complete
                    float animDuration = Mathf.Max(0f, clip.length - fadeTime);
                    yield return new WaitForSeconds(animDuration);
                }
                else
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }

        /// <summary>
        /// Coroutine for Receive_Response animation sequence.
        /// </summary>
        private IEnumerator ReceiveResponseCoroutine(string category, TransitionDirection direction, ResponseType responseType)
        {
            // Set before anything yields, so IsPlayingSequence is already true when
            // PlayReceiveResponseSequence returns.
            isPlayingSequence = true;

            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;

            // Phase 1: Play receive animation
            SetAnimationState(AnimationState.Receive);

            // The receive clip is chosen by category, emotional state and direction. Stance is not
            // part of this lookup.
            AnimationClip receiveClip = config.GetReceiveClip(category, currentEmotionalState, direction);
            if (receiveClip != null)
            {
                // Receive and response clips share the Action_A/Action_B pair, so the response
                // crossfades from the slot the receive clip took into the other one.
                PlayActionClip(receiveClip);

                if (footGrounding != null)
                {
                    footGrounding.TriggerDriftCorrection(fadeTime, receiveClip.length);
                }

                float receiveDuration = Mathf.Max(0f, receiveClip.length - fadeTime);
                yield return new WaitForSeconds(receiveDuration);
            }
            else
            {
                // A missing clip skips the wait entirely, so the response phase begins in the same
                // frame.
                Debug.LogWarning($"[CharacterAnimationController] No receive clip found for {category}/{currentEmotionalState}/{direction}");
            }

            OnReceiveComplete?.Invoke();

            // Phase 2: Play response animation
            SetAnimationState(AnimationState.Response);

            // The response lookup uses the state values at this moment, so a SetCharacterState
            // call during the receive phase changes which response plays.
            AnimationClip responseClip = config.GetResponseClip(responseType, currentEmotionalState, currentStanceState);
            if (responseClip != null)
            {
                PlayActionClip(responseClip);

                if (footGrounding != null)
                {
                    footGrounding.TriggerDriftCorrection(fadeTime, responseClip.length);
                }

                float responseDuration = Mathf.Max(0f, responseClip.length - fadeTime);
                yield return new WaitForSeconds(responseDuration);
            }
            else
            {
                Debug.LogWarning($"[CharacterAnimationController] No response clip found for {responseType}/{currentEmotionalState}/{currentStanceState}");
            }

            OnResponseComplete?.Invoke();

            // Phase 3: Return to idle
            isPlayingSequence = false;
            OnSequenceComplete?.Invoke();

            // Restarting idle replaces currentSequence with the idle loop, which crossfades away
            // from the last Action slot used.
            StartIdleLoop();
        }

        /// <summary>
        /// Coroutine for priority-based Receive animation.
        /// Selects the highest priority animation from the state changes, then plays Response animation.
        /// </summary>
        private IEnumerator ReceiveResponseWithPriorityCoroutine(List<BeliefChangeEvent> stateChanges, ResponseType responseType)
        {
            // Runs the same three phases as ReceiveResponseCoroutine. Only the way the receive
            // clip is chosen differs.
            isPlayingSequence = true;

            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;

            // Phase 1: Play receive animation with priority-based selection
            SetAnimationState(AnimationState.Receive);

            // Use priority-based selection from the receive pool
            AnimationClip receiveClip = config.ReceivePool.GetHighestPriorityClip(stateChanges, currentEmotionalState);
            // A null result from the pool skips the receive wait, so OnReceiveComplete fires and
            // the response starts in the same frame.
            if (receiveClip != null)
            {
                PlayActionClip(receiveClip);

                if (footGrounding != null)
                {
                    footGrounding.TriggerDriftCorrection(fadeTime, receiveClip.length);
                }

                float receiveDuration = Mathf.Max(0f, receiveClip.length - fadeTime);
                yield return new WaitForSeconds(receiveDuration);
            }
            else
            {
                Debug.LogWarning($"[CharacterAnimationController] No receive clip found for given state changes");
            }

            OnReceiveComplete?.Invoke();

            // Phase 2: Play response animation
            SetAnimationState(AnimationState.Response);

            AnimationClip responseClip = config.GetResponseClip(responseType, currentEmotionalState, currentStanceState);
            if (responseClip != null)
            {
                PlayActionClip(responseClip);

                if (footGrounding != null)
                {
                    footGrounding.TriggerDriftCorrection(fadeTime, responseClip.length);
                }

                float responseDuration = Mathf.Max(0f, responseClip.length - fadeTime);
                yield return new WaitForSeconds(responseDuration);
            }
            else
            {
                Debug.LogWarning($"[CharacterAnimationController] No response clip found for {responseType}/{currentEmotionalState}/{currentStanceState}");
            }

            OnResponseComplete?.Invoke();

            // Phase 3: Return to idle
            isPlayingSequence = false;
            OnSequenceComplete?.Invoke();

            StartIdleLoop();
        }

        /// <summary>
        /// Coroutine for special animation playback.
        /// </summary>
        private IEnumerator SpecialAnimationCoroutine(string categoryName)
        {
            // Plays one clip from the named category and then returns to idle. Unlike the thinking
            // loop, it does not repeat.
            isPlayingSequence = true;
            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;
            
            SetAnimationState(AnimationState.Special);
            
            AnimationClip clip = config.GetSpecialClip(categoryName, currentEmotionalState, currentStanceState);
            if (clip != null)
            {
                PlayOtherClip(clip);
                
                if (footGrounding != null)
                {
                    footGrounding.TriggerDriftCorrection(fadeTime, clip.length);
                }
                
                float animDuration = Mathf.Max(0f, clip.length - fadeTime);
                yield return new WaitForSeconds(animDuration);
            }
            else
            {
                // With no clip there is no wait, so OnSequenceComplete fires and idle restarts
                // before PlaySpecialAnimation returns.
                Debug.LogWarning($"[CharacterAnimationController] No special clip found for {categoryName}");
            }

            isPlayingSequence = false;
            OnSequenceComplete?.Invoke();

            StartIdleLoop();
        }

        #region Animation Playback Methods

        /// <summary>
        /// Plays an idle clip by updating the Idle_A or Idle_B override.
        /// </summary>
        private void PlayIdleClip(AnimationClip newClip)
        {
            // Returns without flipping the toggle, so a skipped clip leaves the next one going
            // into the same slot.
            if (newClip == null || overrideController == null) 
            {
                return;
            }
            
            // Get fade duration from config
            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;
            
            // Alternate between Idle_A and Idle_B to force animator to recognize the change
            if (useIdleA)
            {
                // Writing into the slot that is not currently playing leaves the clip of the state
                // being faded out unchanged while the blend runs.
                overrideController[placeholderIdleA.name] = newClip;
                // Updating with zero elapsed time before the crossfade lets the Animator take in
                // the new override without advancing playback.
                animator.Update(0f);
                // Layer 0 and a fixed time offset of 0 start the new clip from its beginning on
                // the base layer, blending over fadeTime seconds.
                animator.CrossFadeInFixedTime("Idle_A", fadeTime, 0, 0f);
                Debug.Log($"[Animation] Playing Idle_A: {newClip.name}");
            }
            else
            {
                overrideController[placeholderIdleB.name] = newClip;
                animator.Update(0f);
                animator.CrossFadeInFixedTime("Idle_B", fadeTime, 0, 0f);
                Debug.Log($"[Animation] Playing Idle_B: {newClip.name}");
            }
            
            useIdleA = !useIdleA;
        }

        /// <summary>
        /// Plays an action clip by updating the Action_A or Action_B override.
        /// </summary>
        private void PlayActionClip(AnimationClip newClip)
        {
            // Uses the same alternating scheme as PlayIdleClip, applied to the Action pair shared
            // by receive and response clips.
            if (newClip == null || overrideController == null) 
            {
                return;
            }
            
            // Get fade duration from config
            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;
            
            // Alternate between Action_A and Action_B to force animator to recognize the change
            if (useActionA)
            {
                overrideController[placeholderActionA.name] = newClip;
                animator.Update(0f);
                animator.CrossFadeInFixedTime("Action_A", fadeTime, 0, 0f);
                Debug.Log($"[Animation] Playing Action_A: {newClip.name}");
            }
            else
            {
                overrideController[placeholderActionB.name] = newClip;
                animator.Update(0f);
                animator.CrossFadeInFixedTime("Action_B", fadeTime, 0, 0f);
                Debug.Log($"[Animation] Playing Action_B: {newClip.name}");
            }
            
            useActionA = !useActionA;
        }

        /// <summary>
        /// Plays a walk clip by updating the Walk override.
        /// </summary>
        private void PlayWalkClip(AnimationClip newClip)
        {
            // Also returns when the Walk placeholder is missing, because its name is the override
            // key.
            if (newClip == null || placeholderWalk == null || overrideController == null) 
            {
                return;
            }
            
            // Walk has no second slot, so calling StartWalk again while walking writes into the
            // state that is already playing.
            overrideController[placeholderWalk.name] = newClip;
            animator.Update(0f);
            
            // Get fade duration from config
            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;
            animator.CrossFadeInFixedTime("Walk", fadeTime, 0, 0f);
            
            Debug.Log($"[Animation] Playing Walk: {newClip.name}");
        }

        /// <summary>
        /// Plays an Other_A or Other_B clip (used for special and thinking animations).
        /// </summary>
        private void PlayOtherClip(AnimationClip newClip)
        {
            // Uses the same alternating scheme for the Other pair. Special clips and thinking
            // repeats share the single useOtherA toggle.
            if (newClip == null || overrideController == null) 
            {
                return;
            }
            
            // Get fade duration from config
            float fadeTime = config != null ? config.CrossfadeDuration : 0.15f;
            
            // Alternate between Other_A and Other_B to force animator to recognize the change
            if (useOtherA)
            {
                overrideController[placeholderOtherA.name] = newClip;
                animator.Update(0f);
                animator.CrossFadeInFixedTime("Other_A", fadeTime, 0, 0f);
                Debug.Log($"[Animation] Playing Other_A: {newClip.name}");
            }
            else
            {
                overrideController[placeholderOtherB.name] = newClip;
                animator.Update(0f);
                animator.CrossFadeInFixedTime("Other_B", fadeTime, 0, 0f);
                Debug.Log($"[Animation] Playing Other_B: {newClip.name}");
            }
            
            useOtherA = !useOtherA;
        }

        /// <summary>
        /// Sets the current animation state and fires the event.
        /// </summary>
        private void SetAnimationState(AnimationState newState)
        {
            // The guard means listeners get one event per transition. Thinking and a special clip
            // both set Special, so moving from thinking to 'Not Understand' raises no event.
            if (currentAnimationState != newState)
            {
                currentAnimationState = newState;
                OnAnimationStateChanged?.Invoke(newState);
            }
        }

        #endregion
    }
}
