using UnityEngine;

/// <summary>
/// Data structure representing the active strategy configuration for a specific scene.
/// </summary>
[System.Serializable]
public struct SceneData
{
    public string sceneName;
    /// <summary>
    /// Holds two separate strategy sets per scene, one for violence and one for drama.
    /// </summary>
    public Strategies violenceStrategies;
    public Strategies dramaticStrategies;
}
