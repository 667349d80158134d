using UnityEngine;

/// <summary>
/// Represents a temporal modifier that changes the difficulty of a specific persuasion attempt.
/// </summary>
[System.Serializable]
public struct StrategyModifier
{
    [Tooltip("The exact name of the strategy to modify (e.g. 'appeal_to_honor').")]
    public string strategyName;
    
    /// <summary>
    /// Range limits only Inspector input to -1..1. The strategy name must match exactly for the
    /// modifier to apply.
    /// </summary>
    [Range(-1f, 1f)]
    [Tooltip("Add this to the success threshold. Positive = Easier (Raises threshold). Negative = Harder (Lowers threshold).")]
    public float thresholdModifier;
}
