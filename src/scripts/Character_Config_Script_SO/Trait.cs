/*
 * A creatable designer asset grouping the assumption and emotion modifiers that make up one
 * character trait. The lists start empty rather than null.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New Trait", menuName = "Viv-lite/Trait")]
public class Trait : ScriptableObject
{
    /// <summary>
    /// A display name; nothing shown here looks traits up by it.
    /// </summary>
    public string traitName = "DefaultTrait";

    [TextArea]
    public string description;

    /// <summary>
    /// Each entry targets an assumption by its name string.
    /// </summary>
    [Header("Assumption Influence")]
    [Tooltip("How this trait modifies the character's dynamic assumptions.")]
    public List<AssumptionModifier> assumptionModifiers = new List<AssumptionModifier>();

    [Header("Emotion Influence")]
    [Tooltip("How this trait directly modifies the character's emotional state float.")]
    public List<EmotionModifier> emotionModifiers = new List<EmotionModifier>();
}
