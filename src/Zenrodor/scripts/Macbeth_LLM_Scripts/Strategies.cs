/*
 * A designer asset holding per-strategy success thresholds, dialogue lines and assumption
 * requirements, each kept as a list of rows keyed by strategy name. The lookup methods each scan
 * their own list linearly and return the first row whose name matches exactly and
 * case-sensitively. On a miss they return null, 0, or an empty collection, depending on the
 * method.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Strategies", menuName = "Stay Thy Blade/Strategies")]
public class Strategies : ScriptableObject
{
    /// <summary>
    /// None of the methods here read this list, so it does not affect any lookup.
    /// </summary>
    public List<string> strategyNames;  // Optional: Keeping track of all available strategies

    public List<StrategyThreshold> successThresholds = new List<StrategyThreshold>();
    public List<StrategyDialogues> dialogueOptions = new List<StrategyDialogues>();

    public List<StrategyAssumptions> assumptions = new List<StrategyAssumptions>();

    /// <summary>
    /// Returns null when nothing matches, which EvaluateStrategy treats as "not in this asset."
    /// </summary>
    public StrategyThreshold GetStrategyThreshold(string strategyName)
    {
        foreach (var threshold in successThresholds)
        {
            if (threshold.strategyName == strategyName)
            {
                return threshold; // Return the whole object
            }
        }
        return null; // Not found
    }

    // --- Helper methods to retrieve data ---
    public float GetThreshold(string strategy)
    {
        foreach (var threshold in successThresholds)
        {
            if (threshold.strategyName == strategy)
                return threshold.threshold;
        }
        // A missing strategy also gives 0, so it cannot be told apart from a configured threshold
        // of 0.
        return 0f;
    }

    public List<string> GetDialogues(string strategy)
    {
        foreach (var dialogue in dialogueOptions)
        {
            if (dialogue.strategyName == strategy)
                return dialogue.dialogues;
        }
        // On a hit the row's own list is returned, so changes made by a caller alter the asset's
        // data.
        return new List<string>();
    }

    // --- Get Assumptions for a strategy ---
    public Dictionary<string, bool> GetAssumptions(string strategy)
    {
        foreach (var assumptionSet in assumptions)
        {
            if (assumptionSet.strategyName == strategy)
            {
                // Returns the case-insensitive dictionary that the row caches.
                return assumptionSet.GetAssumptionsDictionary();
            }
        }
        return new Dictionary<string, bool>(); // Return empty dictionary if no assumptions found for this strategy
    }
}
