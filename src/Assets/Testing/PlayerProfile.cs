/*
 * Defines an asset that scripts a test player: an optional starting stance name, a starting
 * emotion in the 0 to 1 range, and an ordered list of mock interactions that can repeat. Each
 * MockInteraction holds the strategy labels and tone flags a model reply would carry, and
 * ToLLMOutput turns them into an LLMOutput.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Player Profile", menuName = "Viv-lite/Testing/Player Profile")]
public class PlayerProfile : ScriptableObject
{
    [TextArea]
    public string description;

    [Header("Initial Conditions")]
    [Tooltip("The name of the stance the character should start in (must match a Stance SO name). Leave empty for default.")]
    public string forceStartingStance = "";
    
    [Tooltip("The emotional state (0.0 - 1.0) to start at.")]
    [Range(0f, 1f)]
    public float startingEmotion = 0.5f;

    [Header("Sequence")]
    [Tooltip("The sequence of interactions this 'player' will perform.")]
    public List<MockInteraction> interactionSequence = new List<MockInteraction>();
    [Tooltip("If true, the runner will loop this sequence until a terminal state is reached.")]
    public bool loopSequence = true;
}

[System.Serializable]
public class MockInteraction
{
    [Header("Strategy Inputs")]
    public string violencePreventionStrategy = "none_detected";
    public string dramaticStrategy = "none_detected";

    [Header("Rich Data Emulation")]
    public string tone = "Neutral";
    public bool challengesAuthority;
    public bool containsThreat;

    [Header("Test Overrides")]
    [Tooltip("If set, forces the 'success' of the violence strategy to this outcome.")]
    public StrategyOutcome? forceViolenceOutcome;
    [Tooltip("If set, forces the 'success' of the dramatic strategy to this outcome.")]
    public StrategyOutcome? forceDramaticOutcome;

    /// <summary>
    /// Builds a new LLMOutput on each call by copying the five input fields and setting hasRichData
    /// to true. The two force-outcome fields are not part of the result.
    /// </summary>
    public LLMOutput ToLLMOutput()
    {
        return new LLMOutput
        {
            violence_prevention_strategy = violencePreventionStrategy,
            dramatic_strategy = dramaticStrategy,
            tone = tone,
            challenges_authority = challengesAuthority,
            contains_threat = containsThreat,
            hasRichData = true
        };
    }
}
