using UnityEngine;

namespace CharacterAnimation
{
    /// <summary>
    /// Stores response animation clips for cue matching results.
    /// Contains separate pools for Positive and Negative responses,
    /// each with 4 combination states (Agitated/Calm × Defensive/Vulnerable).
    /// </summary>
    [CreateAssetMenu(fileName = "ResponseAnimationPool", menuName = "Character Animation/Response Animation Pool")]
    public class ResponseAnimationPool : ScriptableObject
    {
        // ========================================
        // POSITIVE RESPONSE ANIMATIONS
        // ========================================

        [Header("Positive Response - Agitated")]
        [Tooltip("Positive response when Agitated and Defensive")]
        [SerializeField] private AnimationClip[] positiveAgitatedDefensive;

        [Tooltip("Positive response when Agitated and Vulnerable")]
        [SerializeField] private AnimationClip[] positiveAgitatedVulnerable;

        [Header("Positive Response - Calm")]
        [Tooltip("Positive response when Calm and Defensive")]
        [SerializeField] private AnimationClip[] positiveCalmDefensive;

        [Tooltip("Positive response when Calm and Vulnerable")]
        [SerializeField] private AnimationClip[] positiveCalmVulnerable;

        // ========================================
        // NEGATIVE RESPONSE ANIMATIONS
        // ========================================

        [Header("Negative Response - Agitated")]
        [Tooltip("Negative response when Agitated and Defensive")]
        [SerializeField] private AnimationClip[] negativeAgitatedDefensive;

        [Tooltip("Negative response when Agitated and Vulnerable")]
        [SerializeField] private AnimationClip[] negativeAgitatedVulnerable;

        [Header("Negative Response - Calm")]
        [Tooltip("Negative response when Calm and Defensive")]
        [SerializeField] private AnimationClip[] negativeCalmDefensive;

        [Tooltip("Negative response when Calm and Vulnerable")]
        [SerializeField] private AnimationClip[] negativeCalmVulnerable;

        // ========================================
        // PUBLIC METHODS
        // ========================================

        /// <summary>
        /// Get a random response animation clip based on state combination.
        /// </summary>
        public AnimationClip GetRandomClip(ResponseType response, EmotionalState emotional, StanceState stance)
        {
            AnimationClip[] clips = GetClipArray(response, emotional, stance);

            // There is no fallback to another combination: an empty or unassigned array gives null
            // with a warning.
            if (clips == null || clips.Length == 0)
            {
                Debug.LogWarning($"No response animations found for {response}/{emotional}/{stance}");
                return null;
            }

            // Random.Range with ints excludes the maximum, so every index from 0 to Length - 1 can
            // be picked.
            return clips[Random.Range(0, clips.Length)];
        }

        /// <summary>
        /// Get the clip array for specific state combination.
        /// </summary>
        public AnimationClip[] GetClipArray(ResponseType response, EmotionalState emotional, StanceState stance)
        {
            // Only these eight combinations have arrays; any other value of the three enums
            // returns null, so a new enum member needs its own field and arm here.
            return (response, emotional, stance) switch
            {
                (ResponseType.Positive, EmotionalState.Agitated, StanceState.Defensive) => positiveAgitatedDefensive,
                (ResponseType.Positive, EmotionalState.Agitated, StanceState.Vulnerable) => positiveAgitatedVulnerable,
                (ResponseType.Positive, EmotionalState.Calm, StanceState.Defensive) => positiveCalmDefensive,
                (ResponseType.Positive, EmotionalState.Calm, StanceState.Vulnerable) => positiveCalmVulnerable,

                (ResponseType.Negative, EmotionalState.Agitated, StanceState.Defensive) => negativeAgitatedDefensive,
                (ResponseType.Negative, EmotionalState.Agitated, StanceState.Vulnerable) => negativeAgitatedVulnerable,
                (ResponseType.Negative, EmotionalState.Calm, StanceState.Defensive) => negativeCalmDefensive,
                (ResponseType.Negative, EmotionalState.Calm, StanceState.Vulnerable) => negativeCalmVulnerable,

                _ => null
            };
        }

        /// <summary>
        /// Check if the pool has any clips for a given state.
        /// </summary>
        public bool HasClips(ResponseType response, EmotionalState emotional, StanceState stance)
        {
            // Does the same lookup without the warning, so callers can test a combination before
            // asking for a clip.
            AnimationClip[] clips = GetClipArray(response, emotional, stance);
            return clips != null && clips.Length > 0;
        }
    }
}
