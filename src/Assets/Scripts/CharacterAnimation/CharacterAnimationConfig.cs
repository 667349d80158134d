/*
 * A ScriptableObject asset holding four clip pools and a crossfade time; each clip getter forwards
 * its arguments to one pool's random pick and returns that clip as is. IsValid reports whether all
 * four pools are assigned, and the getters themselves never check, so it is the only guard against
 * an unassigned pool.
 */
using UnityEngine;

namespace CharacterAnimation
{
    /// <summary>
    /// Holds all animation pools used by the CharacterAnimationController
    /// and hands each clip request to the pool that stores those clips.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterAnimationConfig", menuName = "Character Animation/Character Animation Config")]
    public class CharacterAnimationConfig : ScriptableObject
    {
        [Header("Animation Pools")]
        [Tooltip("Idle animations by emotional state and stance")]
        [SerializeField] private IdleAnimationPool idlePool;

        [Tooltip("Receive animations by belief category and transition")]
        [SerializeField] private ReceiveAnimationPool receivePool;

        [Tooltip("Positive/Negative response animations")]
        [SerializeField] private ResponseAnimationPool responsePool;

        [Tooltip("Walk cycles and special animation categories")]
        [SerializeField] private OtherAnimationPool otherPool;

        [Header("Transitions")]
        [Tooltip("Crossfade duration between animations, in seconds")]
        [SerializeField] private float crossfadeDuration = 0.15f;

        public float CrossfadeDuration => crossfadeDuration;
        /// <summary>
        /// Of the four pools, only the receive pool is handed out whole.
        /// </summary>
        public ReceiveAnimationPool ReceivePool => receivePool;

        /// <summary>Checks that every pool is assigned.</summary>
        public bool IsValid()
        {
            // Unity's overloaded != also treats a reference to a destroyed or missing asset as
            // unassigned.
            return idlePool != null && receivePool != null && responsePool != null && otherPool != null;
        }

        public AnimationClip GetIdleClip(EmotionalState emotional, StanceState stance)
        {
            return idlePool.GetRandomClip(emotional, stance);
        }

        public AnimationClip GetWalkClip(EmotionalState emotional, StanceState stance)
        {
            return otherPool.GetRandomWalkClip(emotional, stance);
        }

        public AnimationClip GetSpecialClip(string categoryName, EmotionalState emotional, StanceState stance)
        {
            return otherPool.GetRandomSpecialClip(categoryName, emotional, stance);
        }

        /// <summary>
        /// Receive clips are chosen by transition direction where the other getters take a stance.
        /// </summary>
        public AnimationClip GetReceiveClip(string category, EmotionalState emotional, TransitionDirection direction)
        {
            return receivePool.GetRandomClip(category, emotional, direction);
        }

        public AnimationClip GetResponseClip(ResponseType response, EmotionalState emotional, StanceState stance)
        {
            return responsePool.GetRandomClip(response, emotional, stance);
        }
    }
}
