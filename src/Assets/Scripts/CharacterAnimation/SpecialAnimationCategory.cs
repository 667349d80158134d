/*
 * Holds one named group of special clips and picks one of them at random. Two flags decide which
 * array the pick draws from: with both set it splits by emotional state and stance, with only the
 * emotional flag it splits by emotional state, and otherwise it uses defaultClips. An empty chosen
 * array does not fall back to defaultClips; GetRandomClip then logs a warning and returns null.
 */
using System;
using UnityEngine;

namespace CharacterAnimation
{
    /// <summary>
    /// Defines special animation categories with support for all four state combinations.
    /// </summary>
    [Serializable]
    public class SpecialAnimationCategory
    {
        /// <summary>
        /// Used by the code here only in the warning text.
        /// </summary>
        [Tooltip("Unique identifier for this special animation category")]
        public string categoryName;

        [Tooltip("If true, this category considers the emotional state (Agitated/Calm)")]
        public bool useEmotionalState = false;

        /// <summary>
        /// Has an effect only together with useEmotionalState. On its own, GetClipArray ignores it
        /// and returns defaultClips.
        /// </summary>
        [Tooltip("If true, this category considers the stance state (Defensive/Vulnerable)")]
        public bool useStanceState = false;

        [Header("Animations (use based on state settings above)")]
        [Tooltip("Default animations (used when state flags are false)")]
        public AnimationClip[] defaultClips;

        [Header("Arousal-based Animations (if useEmotionalState is true)")]
        public AnimationClip[] agitatedClips;
        public AnimationClip[] calmClips;

        [Header("Full State Animations (if both flags are true)")]
        public AnimationClip[] agitatedDefensiveClips;
        public AnimationClip[] agitatedVulnerableClips;
        public AnimationClip[] calmDefensiveClips;
        public AnimationClip[] calmVulnerableClips;

        /// <summary>Gets a random animation clip based on the current character states.</summary>
        public AnimationClip GetRandomClip(
            EmotionalState emotional = EmotionalState.Calm,
            StanceState stance = StanceState.Defensive)
        {
            AnimationClip[] clips = GetClipArray(emotional, stance);
            
            if (clips == null || clips.Length == 0)
            {
                Debug.LogWarning($"No special animations found for category '{categoryName}'");
                return null;
            }

            // Integer Random.Range excludes its upper bound, so the index runs from 0 to Length-1.
            // With 3 clips the result is 0, 1 or 2.
            return clips[UnityEngine.Random.Range(0, clips.Length)];
        }

        /// <summary>Gets the appropriate clip array based on state configuration.</summary>
        public AnimationClip[] GetClipArray(EmotionalState emotional, StanceState stance)
        {
            // Example: with both flags set, Agitated and Vulnerable returns
            // agitatedVulnerableClips. With only useEmotionalState set, the same input returns
            // agitatedClips. With only useStanceState set, it returns defaultClips.
            if (useEmotionalState && useStanceState)
            {
                // The discard arm covers enum values outside the four named pairs and returns the
                // default array.
                return (emotional, stance) switch
                {
                    (EmotionalState.Agitated, StanceState.Defensive) => agitatedDefensiveClips,
                    (EmotionalState.Agitated, StanceState.Vulnerable) => agitatedVulnerableClips,
                    (EmotionalState.Calm, StanceState.Defensive) => calmDefensiveClips,
                    (EmotionalState.Calm, StanceState.Vulnerable) => calmVulnerableClips,
                    _ => defaultClips
                };
            }
            else if (useEmotionalState)
            {
                return emotional switch
                {
                    EmotionalState.Agitated => agitatedClips,
                    EmotionalState.Calm => calmClips,
                    _ => defaultClips
                };
            }
            else
            {
                return defaultClips;
            }
        }

        /// <summary>Checks if there are any clips available for the given state combination.</summary>
        public bool HasClips(
            EmotionalState emotional = EmotionalState.Calm,
            StanceState stance = StanceState.Defensive)
        {
            // Uses the same array choice as GetRandomClip, so a true result means GetRandomClip
            // will not hit its empty-array warning for these arguments.
            AnimationClip[] clips = GetClipArray(emotional, stance);
            return clips != null && clips.Length > 0;
        }
    }
}
