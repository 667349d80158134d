using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace CharacterAnimation
{
    /// <summary>
    /// Stores other animation clips including walk cycles and special animations.
    /// Can be either emotionally responsive (Agitated/Calm) or static depending on configuration.
    /// Supports external signal triggering through special categories.
    /// </summary>
    [CreateAssetMenu(fileName = "OtherAnimationPool", menuName = "Character Animation/Other Animation Pool")]
    public class OtherAnimationPool : ScriptableObject
    {
        // ========================================
        // WALK ANIMATIONS
        // ========================================

        [Header("Walk Animations")]
        [Tooltip("If true, walk animations vary by emotional state")]
        [SerializeField] private bool walkUsesEmotionalState = false;

        /// <summary>
        /// Has no effect on its own: stance changes the selection only when walkUsesEmotionalState
        /// is also true.
        /// </summary>
        [Tooltip("If true, walk animations vary by stance state")]
        [SerializeField] private bool walkUsesStanceState = false;

        /// <summary>
        /// Also the fallback for any enum value the switches below do not list.
        /// </summary>
        [Tooltip("Default walk animations (used when state flags are false)")]
        [SerializeField] private AnimationClip[] walkDefault;

        // Emotional State Only Mode
        [Header("Walk - Arousal-based (if walkUsesEmotionalState is true)")]
        [SerializeField] private AnimationClip[] walkAgitated;
        [SerializeField] private AnimationClip[] walkCalm;

        // Full State Mode
        [Header("Walk - Full State (if both flags are true)")]
        [SerializeField] private AnimationClip[] walkAgitatedDefensive;
        [SerializeField] private AnimationClip[] walkAgitatedVulnerable;
        [SerializeField] private AnimationClip[] walkCalmDefensive;
        [SerializeField] private AnimationClip[] walkCalmVulnerable;

        // ========================================
        // SPECIAL ANIMATIONS
        // ========================================

        [Header("Special Animation Categories")]
        [Tooltip("List of special animation categories that can be triggered by external signals")]
        [SerializeField] private List<SpecialAnimationCategory> specialCategories = new List<SpecialAnimationCategory>();

        // ========================================
        // PUBLIC METHODS
        // ========================================

        /// <summary>
        /// Get a random walk animation clip based on emotional and stance states.
        /// </summary>
        public AnimationClip GetRandomWalkClip(
            EmotionalState emotional = EmotionalState.Calm,
            StanceState stance = StanceState.Defensive)
        {
            AnimationClip[] clips = GetWalkClipArray(emotional, stance);

            // There is no fallback to walkDefault here: if the array picked for this state is
            // empty or unset, the result is null.
            if (clips == null || clips.Length == 0)
            {
                Debug.LogWarning($"No walk animations found");
                return null;
            }

            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to Length - 1.
            return clips[Random.Range(0, clips.Length)];
        }

        /// <summary>
        /// Get the walk clip array that should be used based on active settings.
        /// </summary>
        public AnimationClip[] GetWalkClipArray(
            EmotionalState emotional,
            StanceState stance)
        {
            // Full state mode
            if (walkUsesEmotionalState && walkUsesStanceState)
            {
                // A new member in either enum needs an arm here, otherwise it silently gets
                // walkDefault.
                return (emotional, stance) switch
                {
                    (EmotionalState.Agitated, StanceState.Defensive) => walkAgitatedDefensive,
                    (EmotionalState.Agitated, StanceState.Vulnerable) => walkAgitatedVulnerable,
                    (EmotionalState.Calm, StanceState.Defensive) => walkCalmDefensive,
                    (EmotionalState.Calm, StanceState.Vulnerable) => walkCalmVulnerable,
                    _ => walkDefault,
                };
            }

            // Emotional state only mode
            if (walkUsesEmotionalState)
            {
                // Stance is ignored in this mode.
                return emotional switch
                {
                    EmotionalState.Agitated => walkAgitated,
                    EmotionalState.Calm => walkCalm,
                    _ => walkDefault,
                };
            }

            // Default mode (no state variation)
            return walkDefault;
        }

        /// <summary>
        /// Check if walk clips are available for given states.
        /// </summary>
        public bool HasWalkClips(
            EmotionalState emotional = EmotionalState.Calm,
            StanceState stance = StanceState.Defensive)
        {
            // Uses the same selection as GetRandomWalkClip, so true means that call will not hit
            // the empty-array warning.
            AnimationClip[] clips = GetWalkClipArray(emotional, stance);
            return clips != null && clips.Length > 0;
        }

        /// <summary>
        /// Get a special animation category by name.
        /// </summary>
        public SpecialAnimationCategory GetSpecialCategory(string categoryName)
        {
            // The match ignores case; if two categories share a name up to case, the first in the
            // list wins.
            return specialCategories.FirstOrDefault(c =>
                string.Equals(c.categoryName, categoryName, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Get a random special animation clip from a category.
        /// </summary>
        public AnimationClip GetRandomSpecialClip(
            string categoryName,
            EmotionalState emotional = EmotionalState.Calm,
            StanceState stance = StanceState.Defensive)
        {
            SpecialAnimationCategory category = GetSpecialCategory(categoryName);

            if (category == null)
            {
                Debug.LogWarning($"Special category '{categoryName}' not found");
                return null;
            }

            return category.GetRandomClip(emotional, stance);
        }

        /// <summary>
        /// Check if a special category exists.
        /// </summary>
        public bool HasSpecialCategory(string categoryName)
        {
            return GetSpecialCategory(categoryName) != null;
        }

        /// <summary>
        /// Get all special category names.
        /// </summary>
        public List<string> GetSpecialCategoryNames()
        {
            // Names come back as stored and in list order, with duplicates kept.
            return specialCategories.Select(c => c.categoryName).ToList();
        }
    }
}
