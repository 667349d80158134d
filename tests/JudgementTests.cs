/*
 * Tests strategy judgement by building a GameObject that carries VivLiteCharacterState and
 * DecisionMaker with real stance and strategy assets, then feeding LLMOutput values to
 * DetermineOutcome. Play resets emotion and stance before each call, so every check starts from
 * known numbers; calling DetermineOutcome directly keeps the state the previous turn left behind.
 * The assertions read the outcomes and then the emotion, beliefs and terminal state those outcomes
 * produce.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Job 5: DecisionMaker judges strategies against a VivLiteCharacterState living on a GameObject.</summary>
public class JudgementTests : EngineTest
{
    private VivLiteCharacterState character;
    private DecisionMaker decisionMaker;

    public JudgementTests()
    {
        // The constructor runs before every test, so each test gets a fresh Macbeth with the four
        // stances and both strategy sets.
        Engine.Build(() =>
        {
            var macbeth = new GameObject("Macbeth");
            character = macbeth.AddComponent<VivLiteCharacterState>();
            character.defaultStance = Resources.Load<Stance>("Stances/Neutral");
            foreach (string s in new[] { "Neutral", "Defensive", "Vulnerable", "AssertingControl" })
                character.allPossibleStances.Add(Resources.Load<Stance>("Stances/" + s));
            decisionMaker = macbeth.AddComponent<DecisionMaker>();
            decisionMaker.violencePreventionStrategies = Resources.Load<Strategies>("Strategies/MacbethViolence");
            decisionMaker.dramaticStrategies = Resources.Load<Strategies>("Strategies/MacbethDramatic");
        });
    }

    /// <summary>
    /// The dramatic strategy defaults to "none_detected", so only the violence strategy is judged
    /// unless a test names one.
    /// </summary>
    private (StrategyOutcome VPOutcome, StrategyOutcome DSOutcome) Play(float emotion, string stance, string violence, string dramatic = "none_detected")
    {
        character.ResetState(emotion, Resources.Load<Stance>("Stances/" + stance));
        return decisionMaker.DetermineOutcome(new LLMOutput { violence_prevention_strategy = violence, dramatic_strategy = dramatic }, character);
    }

    [Fact]
    public void ThresholdDecidesSuccessAndFailureAndMovesEmotion()
    {
        float threshold = decisionMaker.violencePreventionStrategies.GetThreshold("active_listening");

        Assert.Equal(StrategyOutcome.SUCCESS, Play(threshold - 0.05f, "Neutral", "active_listening").VPOutcome);
        // Success means emotion below the threshold, and it lowers emotion by 0.03; with a
        // threshold of 0.6, 0.55 would become 0.52.
        Assert.Equal(threshold - 0.05f - 0.03f, character.currentEmotionalState, 3);

        Assert.Equal(StrategyOutcome.FAILURE, Play(threshold + 0.05f, "Neutral", "active_listening").VPOutcome);
        // Failure raises emotion by 0.03 instead, 0.65 becoming 0.68 in the same example, and sets
        // FeelsControlSlipping.
        Assert.Equal(threshold + 0.05f + 0.03f, character.currentEmotionalState, 3);
        Assert.True(character.FeelsControlSlipping);
    }

    [Fact]
    public void StanceModifierMovesTheThreshold()
    {
        Stance defensive = Resources.Load<Stance>("Stances/Defensive");
        float threshold = decisionMaker.violencePreventionStrategies.GetThreshold("active_listening");
        float modifier = defensive.GetModifierForStrategy("active_listening");
        Assert.True(modifier < 0f);
        // Half the negative modifier places emotion between the two thresholds; with a threshold
        // of 0.6 and a modifier of -0.2 that gives 0.5, below Neutral's 0.6 but above Defensive's
        // 0.4.
        float between = threshold + modifier / 2f;

        Assert.Equal(StrategyOutcome.SUCCESS, Play(between, "Neutral", "active_listening").VPOutcome);
        Assert.Equal(StrategyOutcome.FAILURE, Play(between, "Defensive", "active_listening").VPOutcome);
    }

    [Fact]
    public void UnmetRequiredBeliefFailsBelowTheThreshold()
    {
        Dictionary<string, bool> required = decisionMaker.dramaticStrategies.GetAssumptions("appeal_to_honor");
        Assert.False(required["IsAuthorityChallenged"]);

        Assert.Equal(StrategyOutcome.SUCCESS, Play(0.1f, "Neutral", "none_detected", "appeal_to_honor").DSOutcome);
        // A successful dramatic strategy lowers emotion by 0.07, taking 0.1 to 0.03.
        Assert.Equal(0.1f - 0.07f, character.currentEmotionalState, 3);

        // challenging_authority (fallback inference) leaves IsAuthorityChallenged true for the next turn.
        Play(0.1f, "Neutral", "none_detected", "challenging_authority");
        Assert.True(character.IsAuthorityChallenged);
        // Calling DetermineOutcome directly skips ResetState, so the challenged-authority belief
        // remains and the appeal fails even though emotion is low.
        var outcome = decisionMaker.DetermineOutcome(new LLMOutput { dramatic_strategy = "appeal_to_honor" }, character);
        Assert.Equal(StrategyOutcome.FAILURE, outcome.DSOutcome);
    }

    [Fact]
    public void HostileAndUndetectedStrategies()
    {
        var hostile = Play(0.5f, "Neutral", "antagonize");
        Assert.Equal(StrategyOutcome.HOSTILE, hostile.VPOutcome);
        Assert.Equal(StrategyOutcome.NONE_DETECTED, hostile.DSOutcome);
        // A hostile strategy raises emotion by 0.1, from 0.5 to 0.6, and leaves the dramatic
        // outcome undetected.
        Assert.Equal(0.6f, character.currentEmotionalState, 3);

        var none = Play(0.5f, "Neutral", "none_detected");
        Assert.Equal((StrategyOutcome.NONE_DETECTED, StrategyOutcome.NONE_DETECTED), (none.VPOutcome, none.DSOutcome));
        Assert.Equal(StrategyOutcome.NONE_DETECTED, Play(0.5f, "Neutral", "unknown_strategy").VPOutcome);
        // Undetected and unrecognised strategy names both leave emotion at 0.5.
        Assert.Equal(0.5f, character.currentEmotionalState, 3);
    }

    [Fact]
    public void EmotionAtTheEdgesEndsInATerminalState()
    {
        // A success lowers 0.03 by 0.03 to about zero, which sets the calm terminal state.
        Play(0.03f, "Neutral", "active_listening");
        Assert.True(character.HasReachedTerminalState);
        Assert.Equal(TerminalStateType.Calm, character.ReachedTerminalState);

        Play(0.95f, "Neutral", "encourage_violence");
        Assert.Equal(TerminalStateType.Agitated, character.ReachedTerminalState);
        // Reaching the agitated end leaves no reaction trigger set.
        Assert.Equal(string.Empty, character.LastDeterminedReactionTrigger);
    }
}
