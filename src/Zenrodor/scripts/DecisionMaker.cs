/*
 * Scores one model output against a character's current state, decides a violence-prevention
 * outcome and a dramatic outcome, and writes the resulting emotional value back to that state.
 * DetermineOutcome derives an impact value and runs each strategy name through EvaluateStrategy.
 * EvaluateStrategy looks the name up in the two Strategies assets, shifts its threshold by the
 * current Stance, and checks the assumption requirements. CalculateNextEmotionalState turns the
 * two outcomes into the next emotional value. UpdateStateAfterInteraction is called last, so both
 * evaluations read the state as it was before this interaction.
 */
using UnityEngine;
using System.Collections.Generic; // Required for Dictionary

public class DecisionMaker : MonoBehaviour
{
    /// <summary>
    /// Searched before dramaticStrategies, so a name defined in both assets uses this asset's
    /// threshold and assumptions.
    /// </summary>
    [Tooltip("ScriptableObject defining Violence Prevention strategies, thresholds, and assumption requirements.")]
    public Strategies violencePreventionStrategies;
    [Tooltip("ScriptableObject defining Dramatic strategies, thresholds, and assumption requirements.")]
    public Strategies dramaticStrategies;

    /// <summary>
    /// Null inputs return FAILURE for both outcomes and leave the character state unchanged.
    /// </summary>
    public (StrategyOutcome VPOutcome, StrategyOutcome DSOutcome) DetermineOutcome(LLMOutput output, VivLiteCharacterState characterState)
    {
        if (characterState == null || output == null)
        {
            Debug.LogError("DetermineOutcome called with nulls!", this);
            return (StrategyOutcome.FAILURE, StrategyOutcome.FAILURE);
        }

        // Confidence is scaled so 0.7 gives 1.0. Repetition halves it, and the 0.01 floor keeps
        // the division below finite and positive. Example: confidence 0.7 with no repetition gives
        // score 1.0. With emotion 0.4, impactMultiplier is 0.4.
        float calculatedScore = output.confidence_score / 0.7f;
        if (output.phrase_repetition) calculatedScore *= 0.5f;
        calculatedScore = Mathf.Max(0.01f, calculatedScore); 

        float impactMultiplier = characterState.currentEmotionalState / calculatedScore;

        StrategyOutcome vOutcome;
        
        // --- SPECIAL CHECK FOR HOSTILE STRATEGIES ---
        bool isHostileAction = output.violence_prevention_strategy == "antagonize" || 
                               output.violence_prevention_strategy == "encourage_violence";

        // Hostile names skip the threshold and assumption checks entirely. They are matched
        // case-sensitively, so only these exact strings count as hostile.
        if (isHostileAction)
        {
            vOutcome = StrategyOutcome.HOSTILE;
            Debug.Log($"DecisionMaker: Hostile strategy detected ('{output.violence_prevention_strategy}'). Outcome: HOSTILE.");
        }
        else
        {
            vOutcome = EvaluateStrategy(output.violence_prevention_strategy, impactMultiplier, characterState);
        }

        // The dramatic name is searched in the violence asset first, the same as a violence name.
        StrategyOutcome dOutcome = EvaluateStrategy(output.dramatic_strategy, impactMultiplier, characterState);

        // The emotional value is computed from the pre-update state and passed in, so
        // UpdateStateAfterInteraction receives it rather than deriving it.
        float nextState = CalculateNextEmotionalState(characterState.currentEmotionalState, vOutcome, dOutcome);
        characterState.UpdateStateAfterInteraction(output, vOutcome, dOutcome, nextState);
        return (vOutcome, dOutcome);
    }

    /// <summary>
    /// The checks run in order: an empty or "none_detected" name gives NONE_DETECTED, a null state
    /// gives FAILURE, and a name missing from both assets gives NONE_DETECTED. Otherwise SUCCESS
    /// needs both the threshold test and every assumption. Example: base threshold 0.5 and stance
    /// bias -0.2 give 0.3. An impactMultiplier of 0.4 is not below 0.3, so the result is FAILURE.
    /// </summary>
    private StrategyOutcome EvaluateStrategy(string strategyName, float impactMultiplier, VivLiteCharacterState characterState)
    {
        if (string.IsNullOrEmpty(strategyName) || strategyName == "none_detected")
        {
            return StrategyOutcome.NONE_DETECTED;
        }
        if (characterState == null)
        {
            return StrategyOutcome.FAILURE;
        }

        // 1. Find the Strategy Data & Assumptions
        Strategies relevantStrategiesSource = null;
        StrategyThreshold thresholdData = null;

        // Check violence strategies first
        if (violencePreventionStrategies != null)
        {
            thresholdData = violencePreventionStrategies.GetStrategyThreshold(strategyName);
            if (thresholdData != null)
            {
                relevantStrategiesSource = violencePreventionStrategies;
            }
        }
        // If not found, check dramatic strategies
        if (thresholdData == null && dramaticStrategies != null)
        {
            thresholdData = dramaticStrategies.GetStrategyThreshold(strategyName);
            if (thresholdData != null)
            {
                relevantStrategiesSource = dramaticStrategies;
            }
        }

        if (thresholdData == null || relevantStrategiesSource == null)
        {
            Debug.LogWarning($"Strategy data for '{strategyName}' not found in provided Strategy assets.");
            return StrategyOutcome.NONE_DETECTED;
        }

        // 2. Get the Modifier from the Stance (The "Mood" bias)
        float stanceBias = 0f;
        // With no stance the bias stays 0 and the asset threshold is used unchanged.
        if (characterState.CurrentStance != null)
        {
            stanceBias = characterState.CurrentStance.GetModifierForStrategy(strategyName);
        }

        // 3. Apply the Modifier to the Threshold
        // If Stance says -0.2, we lower the required score by 0.2.
        // If Stance says +0.1, we raise the required score by 0.1.
        float baseThreshold = thresholdData.threshold;
        // The clamp caps the threshold at 1, for example 0.9 + 0.2 becomes 1.0. Any
        // impactMultiplier of 1 or more therefore always fails, which happens when emotion is at
        // least the score.
        float adjustedThreshold = Mathf.Clamp01(baseThreshold + stanceBias);

        // 4. Check the Score (Emotional State)
        // Macbeth's score must be LOWER than the adjusted threshold to succeed.
        bool metThresholdRequirement = impactMultiplier < adjustedThreshold;

        // 5. Check Hard Logical Requirements (The "Possible Things" check)
        // This ensures, e.g., they can't "Promise Peace" if they don't believe names are important.
        bool metAssumptionRequirements = CheckAssumptionsForStrategy(strategyName, characterState, relevantStrategiesSource);

        // Debugging the decision process
        Debug.Log($"Eval Strategy: '{strategyName}' | " +
                  $"Stance: '{characterState.CurrentStance?.stanceName}' | " +
                  $"Mod: {stanceBias:F2} | " +
                  $"Threshold: {baseThreshold:F2} -> {adjustedThreshold:F2} | " +
                  $"Check: {impactMultiplier:F2} < {adjustedThreshold:F2} = {metThresholdRequirement} | " +
                  $"Assumptions: {metAssumptionRequirements}");

        // 6. Determine Final Result
        if (!metThresholdRequirement || !metAssumptionRequirements)
        {
            // A failed assumption check counts as FAILURE even when the threshold test passed.
            return StrategyOutcome.FAILURE;
        }

        return StrategyOutcome.SUCCESS;
    }

    /// <summary>
    /// Missing or empty requirements pass. Otherwise the first requirement whose current value
    /// differs returns false, and the rest are not checked.
    /// </summary>
    private bool CheckAssumptionsForStrategy(string strategyName, VivLiteCharacterState characterState, Strategies strategySource)
    {
        Dictionary<string, bool> requiredAssumptions = strategySource.GetAssumptions(strategyName);
        if (requiredAssumptions == null || requiredAssumptions.Count == 0)
        {
            return true; // No specific assumptions needed for this strategy
        }

        // Iterates the dictionary built by StrategyAssumptions, whose keys compare
        // case-insensitively.
        foreach (var requirement in requiredAssumptions)
        {
            string assumptionName = requirement.Key;
            bool requiredValue = requirement.Value;

            bool currentValue = characterState.GetAssumptionValue(assumptionName);

            if (currentValue != requiredValue)
            {
                // Assumption requirement NOT met
                Debug.Log($"Strategy '{strategyName}' FAILED Logic Check. Required '{assumptionName}'={requiredValue}, but Character State is {currentValue}.");
                return false;
            }
        }

        return true; // All assumption requirements met
    }

    /// <summary>
    /// The two outcomes add independent deltas to the value, which is then clamped to [0,1].
    /// NONE_DETECTED adds nothing in either switch. HOSTILE is only handled for the violence
    /// outcome. Example: 0.5, with a violence SUCCESS (-0.03) and a dramatic FAILURE (+0.07), gives
    /// 0.54.
    /// </summary>
    public float CalculateNextEmotionalState(float currentState, StrategyOutcome vOutcome, StrategyOutcome dOutcome)
    {
        float nextState = currentState;

        // Evaluate based on strategy outcomes
        float successChange = -0.03f;
        // The violence deltas are ±0.03. The dramatic ones below are larger, at ±0.07.
        float failureChange = 0.03f;
        float dramaticBonus = -0.07f;
        float dramaticBackfire = 0.07f;
        
        // A hostile strategy pushes the value up by 0.1, more than any single failure.
        float hostileEscalationChange = 0.1f;
        
        // Changes from Violence Prevention Strategy
        switch(vOutcome)
        {
            case StrategyOutcome.SUCCESS:
                nextState += successChange;
                break;
            case StrategyOutcome.FAILURE:
                nextState += failureChange;
                break;
            case StrategyOutcome.HOSTILE:
                nextState += hostileEscalationChange;
                break;
                
        }
        
        // Changes from Dramatic Strategy
        switch(dOutcome)
        {
            // The dramatic outcome is applied after the violence outcome. Both are added before
            // clamping, so an intermediate value may leave [0,1].
            case StrategyOutcome.SUCCESS:
                nextState += dramaticBonus;
                break;
            case StrategyOutcome.FAILURE:
                nextState += dramaticBackfire;
                break;
        }

        // Ensure the value stays within [0, 1] range
        return Mathf.Clamp01(nextState);
    }
}
