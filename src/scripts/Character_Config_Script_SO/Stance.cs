using UnityEngine;
using System.Collections.Generic;
using System; // Required for StringComparison

[CreateAssetMenu(fileName = "New Stance", menuName = "Viv-lite/Stance")]
public class Stance : ScriptableObject
{
    [Tooltip("The identifiable name of this stance (e.g., Defensive, Intimidating, SeekingInfo).")]
    public string stanceName = "Neutral";

    [Tooltip("Designer description of what this stance represents.")]
    [TextArea]
    public string description;

    [Header("Assumption Relevance (Visual/Debug Only)")]
    [Tooltip("List of assumptions relevant to this stance. NOTE: As of the Modifier Update, this no longer filters logic. It is for reference/UI only.")]
    public List<string> relevantAssumptionNames = new List<string>();

    [Header("Strategy Overrides")]
    [Tooltip("Specific strategies that become easier or harder in this specific stance.")]
    public List<StrategyModifier> strategyModifiers = new List<StrategyModifier>();

    /// <summary>
    /// Called by the DecisionMaker to see if the Stance wants to modify the threshold of a specific strategy.
    /// </summary>
    /// <param name="strategy">The name of the strategy being evaluated.</param>
    /// <returns>The modifier value (e.g., -0.1 for easier success, +0.1 for harder success). Returns 0 if no specific modifier exists.</returns>
    public float GetModifierForStrategy(string strategy)
    {
        // A missing name or a null list yields 0, which leaves the base threshold unchanged.
        // Matching ignores case, unlike the lookups in Strategies, and the first matching modifier
        // wins.
        if (string.IsNullOrEmpty(strategy) || strategyModifiers == null)
        {
            return 0f;
        }
        
        foreach (var mod in strategyModifiers)
        {
            // Use OrdinalIgnoreCase for case-insensitive comparison
            if (string.Equals(mod.strategyName, strategy, StringComparison.OrdinalIgnoreCase))
            {
                // DecisionMaker adds this to the base threshold and clamps the sum to [0,1].
                // Example: 0.5 with -0.2 becomes 0.3, and the impact value must then be below 0.3.
                return mod.thresholdModifier;
            }
        }
        
        return 0f;
    }
}
