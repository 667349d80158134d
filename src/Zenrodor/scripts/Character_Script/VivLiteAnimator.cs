/*
 * Adapts this component's own emotion, stance, belief-change and response enums to the matching
 * CharacterAnimation types, then forwards each trigger to a CharacterAnimationController. Start
 * fills animationController from the same GameObject if the Inspector left it empty. Every trigger
 * method then calls through that field, so a controller must be assigned or present before any
 * trigger is used. Each enum is converted by an explicit switch, not by its numeric value, so
 * reordering either set of enum members does not change the mapping. The speaking and
 * animation-length methods only log.
 */
using UnityEngine;
using System.Collections.Generic;

using CharacterAnimation;

public class VivLiteAnimator : MonoBehaviour
{
    /// <summary>
    /// Local mirror of CharacterAnimation.EmotionalState; each member is mapped by name in
    /// TriggerReceiveResponseAnimationSequence.
    /// </summary>
    public enum EmotionalState
    {
        Agitated,
        Calm
    }

    /// <summary>
    /// Has a Neutral member that the controller-side mapping folds into Defensive.
    /// </summary>
    public enum StanceState
    {
        Defensive,
        Vulnerable,
        Neutral
    }

    public enum ResponseType
    {
        Positive,
        Negative
    }

    /// <summary>
    /// Serializable, so lists of it can be edited in the Inspector; each entry is rebuilt as a
    /// CharacterAnimation.BeliefChangeEvent with the same categoryName.
    /// </summary>
    [System.Serializable]
    public struct BeliefChangeEvent
    {
        public string categoryName;
        public TransitionDirection direction;

        public BeliefChangeEvent(string categoryName, TransitionDirection direction)
        {
            this.categoryName = categoryName;
            this.direction = direction;
        }
    }

    public enum TransitionDirection
    {
        FalseToTrue,
        TrueToFalse
    }

    public CharacterAnimationController animationController;

    /// <summary>
    /// Runs before the first Update, so a trigger called earlier, for example from another object's
    /// Awake, sees only the Inspector value.
    /// </summary>
    private void Start()
    {
        if (animationController == null)
        {
            animationController = GetComponent<CharacterAnimationController>();
        }
    }

    public void TriggerThinkingAnimation()
    {
        Debug.Log(name +  " VivLiteAnimator: Triggering Thinking Animation");
        animationController.TriggerThinkingAnimation();
    }

    public void TriggerNeutralAnimation() {
        Debug.Log(name +  " VivLiteAnimator: Triggering Neutral Animation");
        animationController.TriggerNeutralAnimation();
    }

    /// <summary>
    /// Converts all four arguments, then makes a single controller call. beliefChanges must not be
    /// null because it is iterated. An empty list forwards an empty list. Only out-of-range casted
    /// enum values reach the default branches.
    /// </summary>
    public void TriggerReceiveResponseAnimationSequence(EmotionalState emotionalState, StanceState stanceState, List<BeliefChangeEvent> beliefChanges, ResponseType responseType)
    {
        Debug.Log(name + " VivLiteAnimator: Receive Response Sequence.");
        Debug.Log($"  Emotion: {emotionalState}");
        Debug.Log($"  Stance: {stanceState}");
        Debug.Log($"  Response Type: {responseType}");

        // Map local enums to global CharacterAnimation enums
        CharacterAnimation.EmotionalState globalEmotion;
        // Out-of-range values fall back to Calm.
        switch (emotionalState)
        {
            case EmotionalState.Agitated: globalEmotion = CharacterAnimation.EmotionalState.Agitated; break;
            case EmotionalState.Calm: globalEmotion = CharacterAnimation.EmotionalState.Calm; break;
            default: globalEmotion = CharacterAnimation.EmotionalState.Calm; break;
        }

        CharacterAnimation.StanceState globalStance;
        switch (stanceState)
        {
            case StanceState.Defensive: globalStance = CharacterAnimation.StanceState.Defensive; break;
            case StanceState.Vulnerable: globalStance = CharacterAnimation.StanceState.Vulnerable; break;
            case StanceState.Neutral: globalStance = CharacterAnimation.StanceState.Defensive; break; // Neutral maps to Defensive
            default: globalStance = CharacterAnimation.StanceState.Defensive; break;
        }

        // A new list is built on each call, so the caller's list is not handed on to the
        // controller.
        List<CharacterAnimation.BeliefChangeEvent> globalBeliefChanges = new List<CharacterAnimation.BeliefChangeEvent>();
        foreach (var change in beliefChanges)
        {
            CharacterAnimation.TransitionDirection globalDirection;
            switch (change.direction)
            {
                case TransitionDirection.FalseToTrue: globalDirection = CharacterAnimation.TransitionDirection.FalseToTrue; break;
                case TransitionDirection.TrueToFalse: globalDirection = CharacterAnimation.TransitionDirection.TrueToFalse; break;
                default: globalDirection = CharacterAnimation.TransitionDirection.FalseToTrue; break;
            }
            globalBeliefChanges.Add(new CharacterAnimation.BeliefChangeEvent(change.categoryName, globalDirection));
        }

        CharacterAnimation.ResponseType globalResponseType;
        switch (responseType)
        {
            case ResponseType.Positive: globalResponseType = CharacterAnimation.ResponseType.Positive; break;
            case ResponseType.Negative: globalResponseType = CharacterAnimation.ResponseType.Negative; break;
            default: globalResponseType = CharacterAnimation.ResponseType.Positive; break;
        }

        // Forwards only the converted values; none of the local enum values reach the controller.
        animationController.TriggerReceiveResponseAnimationSequence(globalEmotion, globalStance, globalBeliefChanges, globalResponseType);
    }
    
    // Legacy compatibility
    public float GetAnimationLength(string triggerName)
    {
        // Returns 2.5 for every triggerName; the argument is not read.
        Debug.Log("Accesing Animation Length");
        return 2.5f; // Default dummy value
    }

    /// <summary>
    /// Only logs; no animation state changes.
    /// </summary>
    public void StartSpeaking()
    {
        Debug.Log("Accesing Legacy Start Speaking");
    }

    /// <summary>
    /// Only logs, like StartSpeaking.
    /// </summary>
    public void StopSpeaking()
    {
        Debug.Log("Accesing Legacy Stop Speaking");
    }
}
