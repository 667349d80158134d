using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs scripted player profiles against a character without the full game loop
/// to measure how successful specific strategy combinations are.
/// </summary>
public partial class HeadlessTester : MonoBehaviour
{
    [Header("References")]
    public VivLiteCharacterState targetCharacter;
    public DecisionMaker decisionMaker;

    [Header("Standard Testing")]
    public List<PlayerProfile> profilesToRun = new List<PlayerProfile>();
    
    public int iterationsPerProfile = 1;
    
    public float stepInterval = 0f;
    public int maxTurns = 20;
    public bool detailedLogs = false;
}
