using UnityEngine;

/// <summary>
/// A simple serializable struct to map a Fragment Type to a specific Thought UI Prefab.
/// This allows us to configure the visual representation of the engine's internal state.
/// </summary>
[System.Serializable]
public struct ThoughtUIMapping
{
    /// <summary>
    /// Serializable, so lists of these mappings can be edited in the Inspector.
    /// </summary>
    public ThoughtCategory category;
    public GameObject prefab;
}
