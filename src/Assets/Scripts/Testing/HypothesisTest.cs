/*
 * Defines an asset describing an A/B comparison of two player profiles and extends HeadlessTester
 * to run it. RunHypothesis starts a coroutine that runs the whole control batch, then the
 * experimental batch. For each iteration, the target character is reset and the profile's scripted
 * inputs are fed through DecisionMaker until a terminal state is reached, the turn cap is hit or
 * the sequence runs out. Each run stores turns, final emotion, outcome and per-strategy emotion
 * deltas in a TestResult. The two result lists are then summarised and compared in one logged
 * report.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// A dedicated container to hold the results of a single experimental run.
/// </summary>
[CreateAssetMenu(fileName = "New Hypothesis", menuName = "Viv-lite/Testing/Hypothesis")]
public class HypothesisTest : ScriptableObject
{
    [Header("The Question")]
    [TextArea] public string hypothesisDescription;
    
    [Header("A/B Test Configuration")]
    [Tooltip("The baseline or suboptimal approach (e.g. Using Logic on a Vulnerable person).")]
    public PlayerProfile controlProfile;
    
    [Tooltip("The optimized approach (e.g. Using Guilt on a Vulnerable person).")]
    public PlayerProfile experimentalProfile;
    
    [Tooltip("How many times to run each profile to average out RNG traits.")]
    public int iterations = 10;
}

/// <summary>
/// Extended Tester that supports "Surgical Testing" - running specific Hypothesis assets against each other.
/// </summary>
public partial class HeadlessTester : MonoBehaviour
{
    [Header("Surgical Testing")]
    [Tooltip("Drag a specific Hypothesis SO here to test a design theory.")]
    public HypothesisTest activeHypothesis;
    

    [ContextMenu("Run Active Hypothesis (A/B Test)")]
    public void RunHypothesis()
    {
        if (activeHypothesis == null)
        {
            Debug.LogError("No Hypothesis assigned!");
            return;
        }

        StartCoroutine(RunHypothesisRoutine());
    }

    private IEnumerator RunHypothesisRoutine()
    {
        Debug.Log($"<color=cyan>=== TESTING HYPOTHESIS: {activeHypothesis.name} ===</color>");
        Debug.Log($"<i>\"{activeHypothesis.hypothesisDescription}\"</i>");

        // 1. Run Control
        List<TestResult> controlResults = new List<TestResult>();
        // Yielding on the nested coroutine makes the control batch finish before the experimental
        // batch starts, because both batches drive the same targetCharacter.
        yield return StartCoroutine(RunBatchInternal(activeHypothesis.controlProfile, activeHypothesis.iterations, controlResults));

        // 2. Run Experiment
        List<TestResult> experimentalResults = new List<TestResult>();
        yield return StartCoroutine(RunBatchInternal(activeHypothesis.experimentalProfile, activeHypothesis.iterations, experimentalResults));

        // 3. Generate Comparison Report
        GenerateComparativeReport(controlResults, experimentalResults);
    }

    private IEnumerator RunBatchInternal(PlayerProfile profile, int iterations, List<TestResult> storage)
    {
        for (int i = 0; i < iterations; i++)
        {
            TestResult result = new TestResult();
            result.ProfileName = profile.name;

            Stance startStance = null;
            // An empty forceStartingStance passes null to ResetState. A name that matches no
            // stance logs a warning and also passes null.
            if (!string.IsNullOrEmpty(profile.forceStartingStance))
            {
                startStance = FindStanceByName(profile.forceStartingStance);
                if (startStance == null)
                {
                    Debug.LogWarning($"Could not find stance '{profile.forceStartingStance}' for profile '{profile.name}'");
                }
            }
            targetCharacter.ResetState(profile.startingEmotion, startStance);

            // Simulation Loop
            int turns = 0;
            int sequenceIndex = 0;

            // A run ends at a terminal state, after maxTurns turns, or when the input sequence is
            // used up and loopSequence is off. For example, 3 inputs with looping on and maxTurns
            // 20 play inputs 0,1,2,0,1,2 and so on until turn 20, unless a terminal state comes
            // first.
            while (!targetCharacter.HasReachedTerminalState && turns < maxTurns)
            {
                if (sequenceIndex >= profile.interactionSequence.Count)
                {
                    // An empty sequence ends the run even with looping on, which leaves turns at
                    // 0.
                    if (profile.loopSequence && profile.interactionSequence.Count > 0) sequenceIndex = 0;
                    else break;
                }

                var input = profile.interactionSequence[sequenceIndex];
                LLMOutput mockResponse = input.ToLLMOutput();

                float previousEmotion = targetCharacter.currentEmotionalState;
                decisionMaker.DetermineOutcome(mockResponse, targetCharacter);
                // Reading the emotional state on both sides of DetermineOutcome isolates the
                // change caused by this one turn.
                float delta = targetCharacter.currentEmotionalState - previousEmotion;

                // The same delta is credited to both strategies named in the response.
                result.TrackStrategy(mockResponse.violence_prevention_strategy, delta);
                result.TrackStrategy(mockResponse.dramatic_strategy, delta);

                turns++;
                sequenceIndex++;
            }

            result.TurnsTaken = turns;
            result.FinalEmotionalState = targetCharacter.currentEmotionalState;
            // Runs that stop without a terminal state, because of the turn cap or the end of the
            // sequence, are recorded as Calm and so count toward the success rate.
            result.FinalOutcome = targetCharacter.HasReachedTerminalState ? targetCharacter.ReachedTerminalState : TerminalStateType.Calm;

            storage.Add(result);

            // The pause comes after each run, not each turn. With stepInterval 0 the whole batch
            // finishes without yielding.
            if (stepInterval > 0) yield return new WaitForSeconds(stepInterval);
        }
    }

    private void GenerateComparativeReport(List<TestResult> control, List<TestResult> experiment)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"\n<color=yellow><b>=== HYPOTHESIS COMPARISON REPORT ===</b></color>");
        
        var cStats = GetBatchStats(control);
        var eStats = GetBatchStats(experiment);
        
        // Compare Success Rate
        sb.AppendLine($"<b>Control Group ({activeHypothesis.controlProfile.name}):</b>");
        sb.AppendLine($"  Success Rate (Calm): {cStats.successRate * 100:F1}% | Avg Turns: {cStats.avgTurns:F1} | Final Emotion: {cStats.avgEmotion:F2}");
        
        sb.AppendLine($"<b>Experimental Group ({activeHypothesis.experimentalProfile.name}):</b>");
        sb.AppendLine($"  Success Rate (Calm): {eStats.successRate * 100:F1}% | Avg Turns: {eStats.avgTurns:F1} | Final Emotion: {eStats.avgEmotion:F2}");

        // Verdict
        sb.AppendLine("<b>--- VERDICT ---</b>");
        float winDelta = eStats.successRate - cStats.successRate;
        float speedDelta = cStats.avgTurns - eStats.avgTurns;

        // The result is confirmed if the success rate rises by more than 10 points, or if it drops
        // by less than 5 points while the experiment averages more than one turn fewer. For
        // example, control at 50% in 8 turns and experiment at 48% in 6.5 turns give winDelta
        // -0.02 and speedDelta 1.5, so the result is confirmed.
        if (winDelta > 0.1f || (winDelta > -0.05f && speedDelta > 1.0f))
        {
            sb.AppendLine($"<color=green>CONFIRMED.</color> Experimental profile performed better.");
            if (winDelta > 0) sb.AppendLine($"  +{winDelta*100:F1}% Success Rate.");
            if (speedDelta > 0) sb.AppendLine($"  Completed {speedDelta:F1} turns faster on average.");
        }
        else if (winDelta < -0.1f)
        {
            sb.AppendLine($"<color=red>BUSTED.</color> Experimental profile performed WORSE.");
            sb.AppendLine($"  {winDelta*100:F1}% Success Rate.");
        }
        else
        {
            // This covers changes within 10 points either way that miss the speed rule, for
            // example winDelta -0.07 with speedDelta 2.
            sb.AppendLine($"<color=grey>INCONCLUSIVE.</color> Results were statistically similar.");
        }

        Debug.Log(sb.ToString());
    }

    // Helper to compute batch stats quickly
    internal static (float successRate, float avgTurns, float avgEmotion) GetBatchStats(List<TestResult> results)
    {
        // The success rate is the fraction of runs ending Calm. For example, 7 Calm outcomes out
        // of 10 gives 0.7.
        float winRate = (float)results.Count(r => r.FinalOutcome == TerminalStateType.Calm) / results.Count;
        float turns = (float)results.Average(r => r.TurnsTaken);
        float emo = results.Average(r => r.FinalEmotionalState);
        return (winRate, turns, emo);
    }
    
    private Stance FindStanceByName(string name)
    {
        if (targetCharacter.allPossibleStances == null) return null;
        // Search the character's list for a stance with the matching name
        return targetCharacter.allPossibleStances.FirstOrDefault(s => s != null && s.stanceName == name);
    }
}
