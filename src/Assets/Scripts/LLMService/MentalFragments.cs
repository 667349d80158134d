using UnityEngine;

/// <summary>
/// Represents a specific, pre-written character thought fragment that the LLM can trigger.
/// </summary>
[System.Serializable]
public struct MentalFragment
{
    public string thoughtText;
    /// <summary>
    /// Range limits only the Inspector slider to 0..1; assignments from code are not clamped.
    /// </summary>
    [Range(0f, 1f)] public float intensity;
}
