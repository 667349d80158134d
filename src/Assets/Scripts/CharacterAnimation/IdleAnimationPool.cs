using UnityEngine;

namespace CharacterAnimation
{
    /// <summary>
    /// Defines idle animations organized by emotional state and stance.
    /// </summary>
    [CreateAssetMenu(fileName = "IdleAnimationPool", menuName = "Character Animation/Idle Animation Pool")]
    public class IdleAnimationPool : ScriptableObject
    {
        [Header("Agitated State")]
        [Tooltip("Animations when character is Agitated and Defensive")]
        [SerializeField] private AnimationClip[] agitatedDefensive;

        [Tooltip("Animations when character is Agitated and Vulnerable")]
        [SerializeField] private AnimationClip[] agitatedVulnerable;

        [Header("Calm State")]
        [Tooltip("Animations when character is Calm and Defensive")]
        [SerializeField] private AnimationClip[] calmDefensive;

        [Tooltip("Animations when character is Calm and Vulnerable")]
        [SerializeField] private AnimationClip[] calmVulnerable;

        /// <summary>Gets a random animation clip for the given emotional state and stance.</summary>
        public AnimationClip GetRandomClip(EmotionalState emotional, StanceState stance)
        {
            AnimationClip[] clips = GetClipArray(emotional, stance);
            // An unassigned array and an empty one are treated alike: a warning and a null return,
            // never an exception.
            if (clips == null || clips.Length == 0)
            {
                Debug.LogWarning($"No idle animations found for {emotional}/{stance}");
                return null;
            }
            // Integer Random.Range excludes the upper bound, so the index always falls between 0
            // and Length - 1.
            return clips[Random.Range(0, clips.Length)];
        }

        /// <summary>Gets the clip array for a specific emotional state and stance combination.</summary>
        public AnimationClip[] GetClipArray(EmotionalState emotional, StanceState stance)
        {
            // Any enum value outside these four pairs maps to null, which GetRandomClip reports as
            // having no clips.
            return (emotional, stance) switch
            {
                (EmotionalState.Agitated, StanceState.Defensive) => agitatedDefensive,
                (EmotionalState.Agitated, StanceState.Vulnerable) => agitatedVulnerable,
                (EmotionalState.Calm, StanceState.Defensive) => calmDefensive,
                (EmotionalState.Calm, StanceState.Vulnerable) => calmVulnerable,
                _ => null
            };
        }

        /// <summary>Checks if there are any clips available for a given state combination.</summary>
        public bool HasClips(EmotionalState emotional, StanceState stance)
        {
            AnimationClip[] clips = GetClipArray(emotional, stance);
            // This mirrors the check in GetRandomClip, so HasClips is false exactly when
            // GetRandomClip would return null.
            return clips != null && clips.Length > 0;
        }
    }
}
