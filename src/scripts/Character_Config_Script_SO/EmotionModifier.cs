using System; // Required for Serializable
using UnityEngine; // Required for Tooltip

// Defines how a trait affects the character's emotional state float (0-1)
[Serializable] 
public class EmotionModifier
{
    [Tooltip("Condition under which this emotional modification applies.")]
    public ApplyCondition condition;

    [Tooltip("The type of modification to apply to the emotional state.")]
    public EmotionEffectType type;

    /// <summary>
    /// No Range attribute applies here, so the Inspector accepts any float, including negatives and
    /// values above 1.
    /// </summary>
    [Tooltip("The amount to add/multiply/set the emotional state by (0-1 range often makes sense for Add/Set, multiplier for Multiply).")]
    public float value; // e.g., Add 0.1f for stubbornness
}
