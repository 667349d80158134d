using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace CharacterAnimation
{
    /// <summary>
    /// Individual receive category containing animation clips for state reception.
    /// Categories are typically based on semantic roles: BPS, FCS, FT, IAC, IC.
    /// </summary>
    [System.Serializable]
    public class ReceiveCategory
    {
        [Tooltip("Name of this category (e.g., BPS, FCS, FT, IAC, IC)")]
        public string categoryName;

        /// <summary>
        /// Min(0) limits only inspector input. Ties are broken by list order in SortedCategories
        /// and by event order in GetHighestPriorityClip.
        /// </summary>
        [Tooltip("Priority of this category (lower number = higher priority)")]
        [Min(0)]
        public int priority;

        [Header("Agitated State Transitions")]
        [Tooltip("Animations for Agitated state, False → True transition")]
        public AnimationClip[] agitatedFalseToTrue;
        [Tooltip("Animations for Agitated state, True → False transition")]
        public AnimationClip[] agitatedTrueToFalse;

        [Header("Calm State Transitions")]
        [Tooltip("Animations for Calm state, False → True transition")]
        public AnimationClip[] calmFalseToTrue;
        [Tooltip("Animations for Calm state, True → False transition")]
        public AnimationClip[] calmTrueToFalse;

        /// <summary>
        /// Get a random animation clip based on emotional and transition states.
        /// </summary>
        public AnimationClip GetRandomClip(EmotionalState emotional, TransitionDirection direction)
        {
            AnimationClip[] clips = GetClipArray(emotional, direction);

            if (clips == null || clips.Length == 0)
            {
                Debug.LogWarning($"No receive animations found for category '{categoryName}' with {emotional}/{direction}");
                return null;
            }

            return clips[Random.Range(0, clips.Length)];
        }

        /// <summary>
        /// Get the clip array for specific state combination.
        /// </summary>
        public AnimationClip[] GetClipArray(EmotionalState emotional, TransitionDirection direction)
        {
            // Any other enum combination yields null, which callers treat as no clips.
            return (emotional, direction) switch
            {
                (EmotionalState.Agitated, TransitionDirection.FalseToTrue) => agitatedFalseToTrue,
                (EmotionalState.Agitated, TransitionDirection.TrueToFalse) => agitatedTrueToFalse,
                (EmotionalState.Calm, TransitionDirection.FalseToTrue) => calmFalseToTrue,
                (EmotionalState.Calm, TransitionDirection.TrueToFalse) => calmTrueToFalse,
                _ => null
            };
        }

        /// <summary>
        /// Check if this category has any animation clips configured.
        /// </summary>
        public bool HasClips(EmotionalState emotional, TransitionDirection direction)
        {
            AnimationClip[] clips = GetClipArray(emotional, direction);
            return clips != null && clips.Length > 0;
        }
    }

    /// <summary>
    /// Event data for a belief state change in a specific category.
    /// </summary>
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

    /// <summary>
    /// ScriptableObject that stores all receive animation clips organized by priority.
    /// Assets are typically named by semantic roles: BPS, FCS, FT, IAC, IC
    /// </summary>
    [CreateAssetMenu(fileName = "ReceiveAnimationPool", menuName = "Character Animation/Receive Animation Pool")]
    public class ReceiveAnimationPool : ScriptableObject
    {
        [Tooltip("List of receive categories. Priority is determined by the 'priority' field in each category.")]
        [SerializeField] private List<ReceiveCategory> categories = new List<ReceiveCategory>();

        /// <summary>
        /// Starts dirty so the first read sorts. Only OnValidate sets it again, so priorities
        /// changed from code at runtime are not picked up by SortedCategories.
        /// </summary>
        private bool _isDirty = true;
        private List<ReceiveCategory> _sortedCategories;

        /// <summary>
        /// Gets the sorted categories (cached for performance).
        /// </summary>
        public IReadOnlyList<ReceiveCategory> SortedCategories
        {
            get
            {
                if (_isDirty || _sortedCategories == null)
                {
                    // OrderBy is a stable sort, so categories with equal priority keep their
                    // inspector order.
                    _sortedCategories = categories.OrderBy(c => c.priority).ToList();
                    _isDirty = false;
                }
                return _sortedCategories;
            }
        }

        /// <summary>
        /// Get a specific category by name.
        /// </summary>
        public ReceiveCategory GetCategory(string categoryName)
        {
            // Searches the unsorted list; with duplicate names (ignoring case), the first in
            // inspector order wins.
            return categories.FirstOrDefault(c =>
                string.Equals(c.categoryName, categoryName, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Get a random animation clip from a specific category.
        /// </summary>
        public AnimationClip GetRandomClip(string categoryName, EmotionalState emotional, TransitionDirection direction)
        {
            ReceiveCategory category = GetCategory(categoryName);
            if (category == null)
            {
                Debug.LogWarning($"Receive category '{categoryName}' not found");
                return null;
            }

            return category.GetRandomClip(emotional, direction);
        }

        /// <summary>
        /// Get an animation clip from the highest priority category among multiple belief changes.
        /// </summary>
        public AnimationClip GetHighestPriorityClip(
            List<BeliefChangeEvent> stateChanges,
            EmotionalState emotional)
        {
            if (stateChanges == null || stateChanges.Count == 0)
            {
                return null;
            }

            // Find the category with the highest priority (lowest priority value)
            ReceiveCategory highestPriorityCategory = null;
            // This is read only after a category has been chosen, so the default value never
            // reaches GetRandomClip.
            BeliefChangeEvent highestPriorityChange = default;
            // Marks that nothing has been found yet; because the comparison is strict, a category
            // whose priority is int.MaxValue can never be chosen.
            int highestPriority = int.MaxValue;

            foreach (var change in stateChanges)
            {
                ReceiveCategory category = GetCategory(change.categoryName);
                if (category == null)
                    continue;

                // Check if this category has clips for the given states
                if (!category.HasClips(emotional, change.direction))
                    continue;

                // Lower priority number = higher priority
                if (category.priority < highestPriority)
                {
                    highestPriority = category.priority;
                    highestPriorityCategory = category;
                    highestPriorityChange = change;
                }
            }

            // If no category found with available clips, return null
            if (highestPriorityCategory == null)
            {
                Debug.LogWarning($"No valid receive category found for the given state changes");
                return null;
            }

            // The chosen category passed HasClips for this direction, so the empty-array warning
            // is not hit; the clip is still picked at random within that array.
            return highestPriorityCategory.GetRandomClip(
                emotional,
                highestPriorityChange.direction);
        }

        /// <summary>
        /// Get information about which category would be selected (for debugging).
        /// </summary>
        public (string categoryName, int priority)? GetHighestPriorityInfo(
            List<BeliefChangeEvent> stateChanges,
            EmotionalState emotional)
        {
            if (stateChanges == null || stateChanges.Count == 0)
            {
                return null;
            }

            // Find the category with the highest priority (lowest priority value)
            ReceiveCategory highestPriorityCategory = null;
            int highestPriority = int.MaxValue;

            foreach (var change in stateChanges)
            {
                ReceiveCategory category = GetCategory(change.categoryName);
                if (category == null)
                    continue;

                // Check if this category has clips for the given states
                if (!category.HasClips(emotional, change.direction))
                    continue;

                // Lower priority number = higher priority
                if (category.priority < highestPriority)
                {
                    highestPriority = category.priority;
                    highestPriorityCategory = category;
                }
            }

            if (highestPriorityCategory == null)
                return null;

            return (highestPriorityCategory.categoryName, highestPriorityCategory.priority);
        }

        /// <summary>
        /// Get all category names.
        /// </summary>
        public List<string> GetCategoryNames()
        {
            return categories.Select(c => c.categoryName).ToList();
        }

        /// <summary>
        /// Check if the pool has a specific category.
        /// </summary>
        public bool HasCategory(string categoryName)
        {
            return GetCategory(categoryName) != null;
        }

        /// <summary>
        /// Unity calls this in the editor when the asset loads or an inspector value changes, so
        /// edits re-sort on the next read.
        /// </summary>
        private void OnValidate()
        {
            _isDirty = true;
        }
    }
}
