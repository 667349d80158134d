using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity does not serialise Dictionary, so pairs are kept as two parallel lists matched by index
/// and turned into a dictionary on demand.
/// </summary>
[Serializable]
public class StrategyAssumptions
{
    public string strategyName;

    // Serialize lists instead of the dictionary directly
    [SerializeField] // Ensures only this is saved
    private List<string> assumptionNames = new List<string>(); // Initialize here
    [SerializeField]
    private List<bool> requiredValues = new List<bool>(); // Initialize here

    // Runtime-only dictionary
    private Dictionary<string, bool> assumptions;

    // Method to get or create the dictionary
    public Dictionary<string, bool> GetAssumptionsDictionary()
    {
        // Rebuild dictionary if it's null or if lists are out of sync
        if (assumptions == null || assumptions.Count != assumptionNames.Count || assumptions.Count != requiredValues.Count)
        {
            // Rebuilt whenever the cached count differs from either list. Skipped empty or
            // duplicate names keep the counts apart, so the dictionary is rebuilt on every call.
            // Names compare without case, so the first of "Trust" and "trust" wins.
            assumptions = new Dictionary<string, bool>(System.StringComparer.OrdinalIgnoreCase);
            // Use the count of the smaller list to avoid index errors
            int count = Mathf.Min(assumptionNames.Count, requiredValues.Count);
            for (int i = 0; i < count; i++) 
            {
                if (!string.IsNullOrEmpty(assumptionNames[i]) && !assumptions.ContainsKey(assumptionNames[i]))
                {
                    assumptions.Add(assumptionNames[i], requiredValues[i]); // Populate from lists
                }
                else if (!string.IsNullOrEmpty(assumptionNames[i]))
                {
                    Debug.LogWarning($"Duplicate assumption name '{assumptionNames[i]}' found for strategy '{strategyName}'. Ignoring duplicate.");
                }
            }
        }
        return assumptions;
    }
}
