/*
 * A serializable rule, listed on a Trait, that names one character assumption, the condition under
 * which it applies, and how it changes that assumption.
 */
using System;
using UnityEngine;

[Serializable] 
public class AssumptionModifier
{
    [Tooltip("Name of the assumption property in VivLiteCharacterState (e.g., BelievesPlayerSincere). Must match dictionary key.")]
    public string targetAssumptionName;

    [Tooltip("Under what condition does this modifier apply?")]
    public ApplyCondition condition;

    [Tooltip("How does this trait modify the assumption?")]
    public ModifierType type;

    /// <summary>
    /// The Range attribute limits Inspector input to 0–1, but a value set from code is not clamped.
    /// </summary>
    [Tooltip("Value for Bias types (0.0 to 1.0 = probability). Ignored for SetTrue/SetFalse.")]
    [Range(0f, 1f)] // Shows a slider in the Inspector
    public float biasStrength = 0.5f;
}
