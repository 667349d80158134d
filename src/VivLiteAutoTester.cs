/*
 * Runs a staged test suite against one character and its decision maker, then logs a colour-tagged
 * report. The suite discovers strategies, stances and traits, then runs five passes one after
 * another as nested coroutines: baseline, per-stance, per-trait, emotion robustness and optional
 * A/B profile comparisons. Each single test resets the character, feeds one strategy through
 * DetermineOutcome and measures the emotion change. Coroutines cannot return values, so results
 * come back through the shared fields lastDelta and lastBatchStats, which callers read right after
 * yielding. Per-strategy counters and trait notes build up in dictionaries until GenerateReport
 * prints them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Reflection;

public class VivLiteAutoTester : MonoBehaviour
{
    [Header("References")]
    public VivLiteCharacterState targetCharacter;
    public DecisionMaker decisionMaker;

    [Header("Design Verification")]
    [Tooltip("List of specific Hypothesis A/B tests to run during Pass E.")]
    public List<HypothesisTest> designHypotheses = new List<HypothesisTest>();

    [Header("Configuration")]
    public bool detailedLogs = false;
    public float stepDelay = 0f;

    private List<string> allStrategies = new List<string>();
    private List<Stance> allStances = new List<Stance>();
    private List<Trait> allTraits = new List<Trait>();

    private Dictionary<string, StrategyMetric> strategyMetrics = new Dictionary<string, StrategyMetric>();
    private List<string> hypothesisResultsLog = new List<string>();
    private Dictionary<string, List<string>> traitImpacts = new Dictionary<string, List<string>>();

    /// <summary>
    /// Running totals for one strategy, built up over passes A, B and D.
    /// </summary>
    private class StrategyMetric
    {
        public string Name;
        public int Successes, Failures, TotalRuns;
        /// <summary>
        /// With no runs yet the rate is 0 rather than a division by zero.
        /// </summary>
        public float SuccessRate => TotalRuns > 0 ? (float)Successes / TotalRuns : 0;
        /// <summary>
        /// Both extremes start at zero, so a strategy whose deltas are all negative keeps a
        /// positive maximum of 0.
        /// </summary>
        public float MaxPositiveImpact = 0f;
        public float MaxNegativeImpact = 0f;
        public List<string> FailureContexts = new List<string>();
    }

    [ContextMenu("Run Full Suite")]
    public void RunFullSuite() => StartCoroutine(RunSuiteRoutine());

    private IEnumerator RunSuiteRoutine()
    {
        Debug.Log("<color=cyan>=== STARTING VIVLITE AUTO-TEST SUITE ===</color>");
        // Discovery must come first, because the trait list is copied here before later passes
        // overwrite the character's traits.
        DiscoverData();
        InitializeMetrics();
        hypothesisResultsLog.Clear();
        traitImpacts.Clear();

        yield return StartCoroutine(PassA_Baseline());
        yield return StartCoroutine(PassB_StanceSensitivity());
        yield return StartCoroutine(PassC_TraitInfluence());
        yield return StartCoroutine(PassD_Robustness());
        InjectTraits(new List<Trait>(allTraits)); // Passes C and D swapped the character's traits; give it its own back

        if (designHypotheses.Count > 0)
            yield return StartCoroutine(PassE_HypothesisVerification());

        GenerateReport();
        Debug.Log("<color=cyan>=== SUITE COMPLETE ===</color>");
    }

    /// <summary>
    /// Strategy names come from both strategy sets and are de-duplicated, so a name in both sets is
    /// tested once. Stances and traits are copied from the character, not referenced.
    /// </summary>
    private void DiscoverData()
    {
        allStrategies.Clear(); allStances.Clear(); allTraits.Clear();
        if (decisionMaker.violencePreventionStrategies != null && decisionMaker.violencePreventionStrategies.strategyNames != null) allStrategies.AddRange(decisionMaker.violencePreventionStrategies.strategyNames);
        if (decisionMaker.dramaticStrategies != null && decisionMaker.dramaticStrategies.strategyNames != null) allStrategies.AddRange(decisionMaker.dramaticStrategies.strategyNames);
        allStrategies = allStrategies.Distinct().ToList();
        if (targetCharacter.allPossibleStances != null) allStances.AddRange(targetCharacter.allPossibleStances);
        if (targetCharacter.definingTraits != null) allTraits.AddRange(targetCharacter.definingTraits);
        Debug.Log($"<color=white>Discovered: {allStrategies.Count} Strategies, {allStances.Count} Stances.</color>");
    }

    private void InitializeMetrics()
    {
        strategyMetrics.Clear();
        // Only discovered names get an entry, and RecordMetric ignores any other name.
        foreach (var s in allStrategies) strategyMetrics[s] = new StrategyMetric { Name = s };
    }

    private IEnumerator PassA_Baseline()
    {
        Debug.Log("<b>Running Pass A: Baseline Impact...</b>");
        // FindStance returns null if no stance is named exactly "Neutral", and that null is passed
        // to ResetState as is.
        var neutral = FindStance("Neutral");
        foreach (var s in allStrategies) yield return RunTestStep(s, neutral, 0.5f, "PassA_Baseline", recordMetrics: true);
    }

    private IEnumerator PassB_StanceSensitivity()
    {
        Debug.Log("<b>Running Pass B: Stance Sensitivity...</b>");
        foreach (var stance in allStances)
        {
            if (stance == null) continue;
            foreach (var s in allStrategies) yield return RunTestStep(s, stance, 0.5f, $"PassB_{stance.stanceName}", recordMetrics: true);
        }
    }

    private IEnumerator PassC_TraitInfluence()
    {
        Debug.Log("<b>Running Pass C: Trait Influence...</b>");
        var neutral = FindStance("Neutral");
        Dictionary<string, float> baselines = new Dictionary<string, float>();
        
        InjectTraits(new List<Trait>());
        foreach (var strategy in allStrategies)
        {
            // Metrics are off in this pass, so trait runs do not count toward strategy success
            // rates.
            yield return RunTestStep(strategy, neutral, 0.5f, "PassC_Baseline", false);
            // RunTestStep sets lastDelta before its own yield, so after the nested coroutine
            // finishes this reads that step's delta.
            baselines[strategy] = lastDelta;
        }

        foreach (var trait in allTraits)
        {
            if (trait == null) continue;
            InjectTraits(new List<Trait> { trait });
            foreach (var strategy in allStrategies)
            {
                yield return RunTestStep(strategy, neutral, 0.5f, $"PassC_{trait.traitName}", false);
                // Example: a baseline of -0.05 and a trait run of -0.12 give a diff of -0.07,
                // which is above the 0.01 cut-off and is recorded as "(-0.07)".
                float diff = lastDelta - baselines[strategy];
                if (Mathf.Abs(diff) > 0.01f) RecordTraitImpact(trait.traitName, strategy, diff);
            }
        }
    }

    private IEnumerator PassD_Robustness()
    {
        Debug.Log("<b>Running Pass D: Robustness...</b>");
        // Each stance is tried at these four starting emotions with every strategy, with traits
        // cleared. The F1 label shows 0.9 as "0.9".
        var emotionSteps = new float[] { 0.1f, 0.25f, 0.75f, 0.9f };
        InjectTraits(new List<Trait>());
        foreach (var stance in allStances)
        {
            if (stance == null) continue;
            foreach (var emo in emotionSteps)
            {
                foreach (var t in allStrategies)
                    yield return RunTestStep(t, stance, emo, $"PassD_{stance.stanceName}_{emo:F1}", recordMetrics: true);
            }
        }
    }

    private IEnumerator PassE_HypothesisVerification()
    {
        Debug.Log($"<b>Running Pass E: Verifying {designHypotheses.Count} Design Hypotheses...</b>");
        
        foreach (var hypothesis in designHypotheses)
        {
            if (hypothesis == null) continue;
            // The control batch runs first, and its stats are copied out before the experimental
            // batch overwrites lastBatchStats.
            yield return StartCoroutine(RunProfileBatch(hypothesis.controlProfile, hypothesis.iterations));
            var controlStats = lastBatchStats;
            yield return StartCoroutine(RunProfileBatch(hypothesis.experimentalProfile, hypothesis.iterations));
            var expStats = lastBatchStats;

            float winRateDiff = expStats.SuccessRate - controlStats.SuccessRate;
            float speedImprovement = controlStats.AvgTurns - expStats.AvgTurns;
            string result = "<color=grey>INCONCLUSIVE</color>";
            // A hypothesis is confirmed by a win-rate gain over 10 points, or by a loss under 5
            // points combined with a saving of more than one turn. Example: control 50% in 6 turns
            // and experiment 58% in 4.5 turns give a diff of 0.08 and a saving of 1.5, so it is
            // CONFIRMED.
            if (winRateDiff > 0.10f || (winRateDiff > -0.05f && speedImprovement > 1.0f)) result = "<color=green>CONFIRMED</color>";
            else if (winRateDiff < -0.10f) result = "<color=red>BUSTED</color>";

            string logRes = $"{result} | <b>{hypothesis.name}</b>: Imp={winRateDiff*100:F0}% Spd={speedImprovement:F1} turns.";
            hypothesisResultsLog.Add(logRes);
            
            if (detailedLogs) Debug.Log($"Hypothesis {hypothesis.name}: {result}");
        }
    }

    /// <summary>
    /// Success means the character ended in the Calm terminal state. Other terminal states and runs
    /// cut off early count as failures, but their turns still go into the average.
    /// </summary>
    private IEnumerator RunProfileBatch(PlayerProfile profile, int iterations)
    {
        int successes = 0;
        float totalTurns = 0;
        float totalFinalEmotion = 0;

        for (int i = 0; i < iterations; i++)
        {
            // Reset
            Stance foundStance = null;
            // An empty forceStartingStance leaves the stance null. A name that matches nothing
            // also gives null.
            if (!string.IsNullOrEmpty(profile.forceStartingStance)) foundStance = FindStance(profile.forceStartingStance);
            targetCharacter.ResetState(profile.startingEmotion, foundStance);

            // Execute
            int turns = 0;
            int seqIdx = 0;
            // Each run is capped at 20 turns, so a looping sequence that never reaches a terminal
            // state still ends.
            int safety = 20;

            while (!targetCharacter.HasReachedTerminalState && turns < safety)
            {
                if (seqIdx >= profile.interactionSequence.Count)
                {
                    // Without looping, running out of interactions ends the run early. An empty
                    // sequence ends it before any turn.
                    if (profile.loopSequence && profile.interactionSequence.Count > 0) seqIdx = 0;
                    else break;
                }

                var output = profile.interactionSequence[seqIdx].ToLLMOutput();
                decisionMaker.DetermineOutcome(output, targetCharacter);
                turns++;
                seqIdx++;
            }

            if (targetCharacter.ReachedTerminalState == TerminalStateType.Calm) successes++;
            totalTurns += turns;
            totalFinalEmotion += targetCharacter.currentEmotionalState;

            // With stepDelay at zero this coroutine never yields, so the whole batch finishes
            // inside the StartCoroutine call.
            if (stepDelay > 0) yield return new WaitForSeconds(stepDelay);
        }
        
        lastBatchStats = new ProfileRunStats {
            SuccessRate = (float)successes / iterations,
            AvgTurns = totalTurns / iterations,
            AvgFinalEmotion = totalFinalEmotion / iterations
        };
    }

    private IEnumerator RunTestStep(string strategyName, Stance forcedStance, float startEmotion, string context, bool recordMetrics = true)
    {
        targetCharacter.ResetState(startEmotion, forcedStance);
        LLMOutput output = new LLMOutput();
        
        // A strategy counts as violence prevention when that set returns a threshold for its name.
        // Every other name is sent as a dramatic strategy.
        bool isViolence = decisionMaker.violencePreventionStrategies != null && 
                          decisionMaker.violencePreventionStrategies.GetStrategyThreshold(strategyName) != null;

        if (isViolence)
        {
            output.violence_prevention_strategy = strategyName;
            // The unused slot is filled with "none_detected" so only the tested strategy is
            // judged.
            output.dramatic_strategy = "none_detected";
        }
        else
        {
            output.violence_prevention_strategy = "none_detected";
            output.dramatic_strategy = strategyName;
        }

        float emoBefore = targetCharacter.currentEmotionalState;
        var result = decisionMaker.DetermineOutcome(output, targetCharacter);
        // The outcome is taken from the slot that was filled.
        StrategyOutcome outcome = isViolence ? result.VPOutcome : result.DSOutcome;
        float emoAfter = targetCharacter.currentEmotionalState;
        lastDelta = emoAfter - emoBefore;

        if (recordMetrics) RecordMetric(strategyName, outcome, lastDelta, context);
        if (detailedLogs) Debug.Log($"[{context}] Strat: {strategyName} -> {outcome}");
        // Every step yields at least once, so at zero delay each test takes one frame.
        if (stepDelay > 0) yield return new WaitForSeconds(stepDelay); else yield return null;
    }

    /// <summary>
    /// Shared return channels for the nested coroutines, holding the latest step delta and the
    /// latest batch statistics.
    /// </summary>
    private float lastDelta = 0f;
    private ProfileRunStats lastBatchStats = new ProfileRunStats();
    private class ProfileRunStats { public float SuccessRate, AvgTurns, AvgFinalEmotion; }

    private void InjectTraits(List<Trait> traits)
    {
        if (targetCharacter == null) return;
        // The list reference is stored directly, so callers pass fresh lists to keep allTraits
        // from being changed through the character.
        targetCharacter.definingTraits = traits;
        // The character keeps a private name cache, which is rebuilt here so lookups by trait name
        // match the injected list. If the field does not exist, only definingTraits changes.
        var field = targetCharacter.GetType().GetField("traitNamesCache", BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null)
        {
            var newCache = new HashSet<string>();
            // Null entries are skipped, and duplicate names collapse into one entry of the set.
            if (traits != null) foreach(var t in traits) if(t!=null) newCache.Add(t.traitName);
            field.SetValue(targetCharacter, newCache);
        }
    }

    private void RecordTraitImpact(string trait, string strategy, float diff)
    {
        if (!traitImpacts.ContainsKey(trait)) traitImpacts[trait] = new List<string>();
        // Only positive values get an explicit "+", because negative values already print their
        // minus sign.
        string sign = diff > 0 ? "+" : "";
        traitImpacts[trait].Add($"{strategy} ({sign}{diff:F2})");
    }

    private void RecordMetric(string strategy, StrategyOutcome outcome, float diff, string context)
    {
        if (!strategyMetrics.ContainsKey(strategy)) return;
        var m = strategyMetrics[strategy];
        m.TotalRuns++;
        // Any outcome other than SUCCESS counts as a failure, but only FAILURE outcomes are logged
        // in FailureContexts.
        if (outcome == StrategyOutcome.SUCCESS) m.Successes++; else m.Failures++;
        if (diff > m.MaxPositiveImpact) m.MaxPositiveImpact = diff;
        if (diff < m.MaxNegativeImpact) m.MaxNegativeImpact = diff;
        // At most five failure contexts are kept per strategy.
        if (outcome == StrategyOutcome.FAILURE && m.FailureContexts.Count < 5) m.FailureContexts.Add(context);
    }

    /// <summary>
    /// Returns the first stance whose name matches exactly, or null when none does.
    /// </summary>
    private Stance FindStance(string name) => allStances.FirstOrDefault(s => s != null && s.stanceName == name);

    private void GenerateReport()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("<b>VIVLITE HEALTH & DESIGN REPORT</b>");
        sb.AppendLine("--------------------------------------------------");

        if (hypothesisResultsLog.Count > 0)
        {
            sb.AppendLine("\n<b>DESIGN VERIFICATION (Hypothesis Tests)</b>");
            foreach (var res in hypothesisResultsLog) sb.AppendLine($"  {res}");
        }

        sb.AppendLine("\n<b>STRATEGY ROBUSTNESS</b>");
        // Strategies are listed from the highest success rate to the lowest.
        var sorted = strategyMetrics.Values.OrderByDescending(m => m.SuccessRate).ToList();
        foreach (var m in sorted)
        {
            // Rates above 80% show green and rates below 30% show red. Example: 3/10 is exactly
            // 0.3, so it shows yellow.
            string color = m.SuccessRate > 0.8f ? "green" : m.SuccessRate < 0.3f ? "red" : "yellow";
            // The name is left-aligned in 20 characters, and impacts print as the most negative
            // delta, then the most positive.
            sb.AppendLine($"<color={color}>{m.Name,-20}</color>: {m.SuccessRate*100:F0}% ({m.Successes}/{m.TotalRuns}) | Max Impact: {m.MaxNegativeImpact:F2} / +{m.MaxPositiveImpact:F2}");
        }

        sb.AppendLine("\n<b>TRAIT INFLUENCE</b>");
        if (traitImpacts.Count == 0) sb.AppendLine("  No significant trait impacts.");
        // Each trait lists at most its first five recorded strategy shifts.
        foreach (var kvp in traitImpacts) sb.AppendLine($"  {kvp.Key}: {string.Join(", ", kvp.Value.Take(5))}");

        Debug.Log(sb.ToString());
    }
}
