/*
 * Runs each conversational turn for the Macbeth character. A JSON reply reaches HandleReply, which
 * parses it and rejects empty results. ProcessLLMOutput then sends high-confidence topical
 * questions to HandleTopicalResponse; otherwise it asks the DecisionMaker for strategy outcomes,
 * builds a telemetry record, refreshes the emotion slider and checks for a terminal state. Both
 * paths end in DisplayDialogueAfterDelay, which waits out the reaction animation, starts the
 * speaking animation, shows the line through DialogueManager and sends the telemetry. The shared
 * experienceHasEnded flag is set by EndExperience and makes later replies and resumed coroutines
 * stop. Only ResetExperience clears it, along with the topic counts and session ID.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class DemoManager : MonoBehaviour
{
    [Header("Secrets")]
    [Tooltip(
        "SecretsConfig is used to store sensitive information like API keys, endpoints, etc. Ensure this is set up correctly."
    )]
    public SecretsConfig secrets;

    [Header("Topical Questions")]
    [Tooltip("The ScriptableObject containing all topical dialogue responses.")]
    public TopicalDialogueConfig topicalDialogueConfig;

    /// <summary>
    /// Compared with &gt;= against question_match_score, so with the default 0.55 a score of
    /// exactly 0.55 counts as topical.
    /// </summary>
    [Tooltip(
        "The confidence score required to treat a user's input as a specific topical question."
    )]
    [Range(0f, 1f)]
    public float questionTopicConfidenceThreshold = 0.55f;

    /// <summary>
    /// Applied only on the first ask of a given topic flag; with the default 0.05, an emotion of
    /// 0.5 becomes 0.45.
    /// </summary>
    [Tooltip(
        "How much Macbeth's agitation DECREASES on the first ask. (Value is subtracted from emotion)."
    )]
    [Range(0f, 0.25f)]
    public float firstAskEmotionalBonus = 0.05f;

    /// <summary>
    /// Applied on the third and every later ask of the same flag; with the default 0.1, an emotion
    /// of 0.45 becomes 0.55.
    /// </summary>
    [Tooltip(
        "How much Macbeth's agitation INCREASES on repeated asks (3rd time+). (Value is added to emotion)."
    )]
    [Range(0f, 0.25f)]
    public float repeatedAskEmotionalPenalty = 0.1f;

    // This dictionary will track the current session's question counts.
    private Dictionary<string, int> topicalQuestionCounts;

    [Header("Component References")]
    public DecisionMaker decisionMaker;
    public DialogueManager dialogueManager;
    public VivLiteCharacterState characterState;
    public VivLiteAnimator vivLiteAnimator;
    public EmotionalStateSlider emotionalStateSlider;
    public GameObject userTranscriptionTextObject;

    [Header("UI Feedback")]
    public CanvasGroup thinkingIndicatorCanvasGroup;
    public float uiFadeDuration = 0.3f;
    private Coroutine thinkingFadeCoroutine;

    [Header("UI Panels")]
    public GameObject settingsPanel;

    [Header("Ending & Reset Logic")]
    [TextArea]
    public string calmEndingMessage = "Macbeth appears to have found a moment of peace...";

    [TextArea]
    public string agitatedEndingMessage =
        "Consumed by agitation, Macbeth's mind offers no respite...";
    /// <summary>
    /// Passed to ResetState by ResetExperience; Start leaves the character's emotion as it already
    /// is.
    /// </summary>
    public float initialCharacterEmotion = 0.5f;
    public GameObject resetButtonObject;

    [Header("Demo Runtime")]
    public float executionTime;
    public bool isRunning = false;
    /// <summary>
    /// Once true, HandleReply, ProcessLLMOutput and any resumed DisplayDialogueAfterDelay return
    /// without acting; only ResetExperience sets it back to false.
    /// </summary>
    private bool experienceHasEnded = false;

    /// <summary>
    /// Missing references are resolved here before any turn is processed; a missing characterState
    /// disables the component, so Update stops running.
    /// </summary>
    void Start()
    {
        topicalQuestionCounts = new Dictionary<string, int>();

        if (secrets == null)
        {
            Debug.LogError("SecretsConfig not assigned to DemoManager!");
            // Logs the error first, then falls back to loading the config from the Resources
            // folder.
            secrets = Resources.Load<SecretsConfig>("Secrets/Secrets");
        }

        if (characterState == null)
        {
            Debug.LogError("CharacterState not assigned in DemoManager!", this);
            enabled = false;
            return;
        }

        if (decisionMaker == null)
        {
            decisionMaker = FindFirstObjectByType<DecisionMaker>();
        }
        if (dialogueManager == null)
        {
            dialogueManager = FindFirstObjectByType<DialogueManager>();
        }

        // Searches the character's own hierarchy first and then the whole scene, so an animator
        // attached to the character is preferred.
        if (vivLiteAnimator == null && characterState != null)
        {
            vivLiteAnimator = characterState.GetComponentInChildren<VivLiteAnimator>();
        }
        if (vivLiteAnimator == null)
        {
            vivLiteAnimator = FindFirstObjectByType<VivLiteAnimator>();
        }

        if (emotionalStateSlider == null)
        {
            emotionalStateSlider = FindFirstObjectByType<EmotionalStateSlider>();
        }
        if (emotionalStateSlider != null)
        {
            // Syncs the slider to whatever emotion the character state already holds at startup.
            emotionalStateSlider.SetEmotionalState(characterState.currentEmotionalState);
        }
        else
        {
            Debug.LogWarning("EmotionalStateSlider not assigned or found.", this);
        }

        // Hides the indicator at once, with no fade, so it does not flash on the first frame.
        SetThinkingIndicator(false, true);

        if (resetButtonObject != null)
        {
            // The reset button stays hidden until EndExperience shows it.
            resetButtonObject.SetActive(false);
        }
    }

    void Update()
    {
        if (isRunning)
        {
            executionTime += Time.deltaTime;
        }

        // Escape quits at any point, including during a turn.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            QuitGame();
        }
    }

    /// <summary>
    /// Called by the Transcriber on a successful reply.
    /// Parses the JSON and passes it to the core processing logic.
    /// </summary>
    public void HandleReply(string llmJsonReply)
    {
        // Replies that arrive after an ending are dropped so they cannot start new dialogue over
        // the ending screen.
        if (experienceHasEnded)
        {
            Debug.Log("Experience has ended, ignoring LLM reply.");
            return;
        }

        // Stops the response timer that Update advances.
        isRunning = false;
        executionTime = 0f;
        Debug.Log("DemoManager: LLM JSON Reply received: " + llmJsonReply);

        LLMOutput parsedOutput = LLMOutput.ParseJsonFormat(llmJsonReply);

        // A turn is rejected when parsing fails, or when there is no rich data and both strategies
        // are exactly "none_detected" (an ordinal, case-sensitive match). The thinking indicator
        // is faded out so the UI does not stay stuck in its thinking state.
        if (
            parsedOutput == null
            || (
                !parsedOutput.hasRichData
                && parsedOutput.violence_prevention_strategy == "none_detected"
                && parsedOutput.dramatic_strategy == "none_detected"
            )
        )
        {
            Debug.LogError("Failed to parse LLM output or received insufficient data.", this);
            SetThinkingIndicator(false, false);
            return;
        }

        ProcessLLMOutput(parsedOutput);
    }

    /// <summary>
    /// This is the core logic of the application.
    /// It takes the parsed LLM data and orchestrates the state change.
    /// </summary>
    public void ProcessLLMOutput(LLMOutput output)
    {
        // Helper to check if a strategy is actually valid/playable
        bool IsValidStrategy(string s)
        {
            // Null, empty, "none" and "none_detected" (case-insensitive) are not playable
            // strategies, so they never become keys in StrategyOutcomes.
            return !string.IsNullOrEmpty(s)
                && !s.Equals("none", System.StringComparison.OrdinalIgnoreCase)
                && !s.Equals("none_detected", System.StringComparison.OrdinalIgnoreCase);
        }

        if (experienceHasEnded)
            return;

        // Implement the confidence-threshold check.
        if (
            output.question_flag != "none"
            && output.question_match_score >= questionTopicConfidenceThreshold
        )
        {
            // A topical match bypasses the DecisionMaker entirely. For example, a flag with score
            // 0.60 goes topical, while the same flag with 0.50 falls through to the standard path.
            Debug.Log(
                $"<color=cyan>Topical Question Detected!</color> Flag: '{output.question_flag}', Score: {output.question_match_score:F2}."
            );
            HandleTopicalResponse(output);
            return;
        }

        Debug.Log(
            $"DemoManager: No high-confidence topic. Using standard logic. Input Strategies: V={output.violence_prevention_strategy}, D={output.dramatic_strategy}"
        );

        // The standard path needs both the state and the decision maker; if either is missing the
        // turn is abandoned and the thinking indicator is cleared.
        if (characterState == null || decisionMaker == null)
        {
            Debug.LogError("Missing critical components in ProcessLLMOutput!", this);
            SetThinkingIndicator(false, false);
            return;
        }
        if (vivLiteAnimator == null)
        {
            Debug.LogWarning(
                "VivLiteAnimator component is missing. Running without animation.",
                this
            );
        }

        // PREPARE TELEMETRY (Full Context)
        var outcome = decisionMaker.DetermineOutcome(output, characterState);

        // The snapshot is taken after DetermineOutcome returns, so it records the character state,
        // stance and reaction trigger as that call leaves them.
        var turnData = new TurnTelemetryData
        {
            SessionId = Transcriber.SessionID,
            PlayerTranscript = output.user_statement,

            // State Snapshot
            EmotionalState = characterState.currentEmotionalState,
            Stance = characterState.CurrentStance?.stanceName ?? "None",
            CoreBeliefs = characterState.GetCurrentAssumptionsSnapshot(),

            // Outcome & Reaction
            ReactionTrigger = characterState.LastDeterminedReactionTrigger,
            ReactionJustification = characterState.LastReactionJustification,

            StrategyOutcomes = new Dictionary<string, bool>(),
        };

        // Populate Outcomes
        if (IsValidStrategy(output.violence_prevention_strategy))
        {
            // Records true only for SUCCESS. If both strategies carry the same name, the dramatic
            // result written next overwrites this entry.
            turnData.StrategyOutcomes[output.violence_prevention_strategy] =
                outcome.VPOutcome == StrategyOutcome.SUCCESS;
        }
        if (IsValidStrategy(output.dramatic_strategy))
        {
            turnData.StrategyOutcomes[output.dramatic_strategy] =
                outcome.DSOutcome == StrategyOutcome.SUCCESS;
        }

        // Refreshes the slider before the terminal check, so the final emotion is visible under
        // the ending screen too.
        if (emotionalStateSlider != null)
        {
            emotionalStateSlider.SetEmotionalState(characterState.currentEmotionalState);
        }

        // An ending turn returns before the dialogue coroutine starts, so it shows no reply line
        // and sends no telemetry.
        if (characterState.HasReachedTerminalState && !experienceHasEnded)
        {
            EndExperience(characterState.ReachedTerminalState);
            return;
        }

        string reactionTrigger = characterState.LastDeterminedReactionTrigger;
        float reactionDelay = 0f;

        // The delay is the length of the reaction clip, so dialogue starts when the reaction
        // finishes; with no trigger or no animator it is 0 and dialogue starts on the next frame.
        if (!string.IsNullOrEmpty(reactionTrigger) && vivLiteAnimator != null)
        {
            reactionDelay = vivLiteAnimator.GetAnimationLength(reactionTrigger);
            Debug.Log($"Reaction '{reactionTrigger}' triggered. Delay: {reactionDelay:F2}");
        }
        else
        {
            Debug.Log("No reaction trigger determined or AnimatorController missing.");
        }

        StartCoroutine(DisplayDialogueAfterDelay(reactionDelay, output, outcome, turnData));
    }

    /// <summary>
    /// Changes emotion directly from how many times the same topic flag has been asked, then shows
    /// the configured line for that count.
    /// </summary>
    private void HandleTopicalResponse(LLMOutput output)
    {
        string topicFlag = output.question_flag;

        // Counts are per topic flag and last for the session; ResetExperience clears them.
        if (topicalQuestionCounts.ContainsKey(topicFlag))
        {
            topicalQuestionCounts[topicFlag]++;
        }
        else
        {
            topicalQuestionCounts[topicFlag] = 1;
        }

        int askCount = topicalQuestionCounts[topicFlag];
        Debug.Log($"Topic '{topicFlag}' has been asked {askCount} time(s).");

        // 2. Directly modify emotional state
        float currentEmotion = characterState.currentEmotionalState;
        // Trace from 0.5 with the defaults: the first ask gives 0.45, the second leaves it at
        // 0.45, and the third gives 0.55.
        switch (askCount)
        {
            case 1:
                characterState.SetEmotionalState(currentEmotion - firstAskEmotionalBonus);
                Debug.Log("First time asking. Applying emotional bonus.");
                break;
            case 2:
                Debug.Log("Second time asking. No emotional change.");
                break;
            default: // 3 or more times
                characterState.SetEmotionalState(currentEmotion + repeatedAskEmotionalPenalty);
                Debug.Log("Repeatedly asking. Applying emotional penalty.");
                break;
        }

        // 3. Update the UI immediately
        if (emotionalStateSlider != null)
        {
            // Updates the slider right away, before the line is chosen, since the line lookup
            // below depends on the new emotion.
            emotionalStateSlider.SetEmotionalState(characterState.currentEmotionalState);
        }

        // 4. Get the specific dialogue line
        string topicalDialogue = topicalDialogueConfig.GetDialogueForTopic(
            topicFlag,
            askCount,
            characterState.currentEmotionalState
        );

        // Topical replies play no reaction animation, so the line appears one frame after the
        // coroutine starts.
        float animationDelay = 0f;

        // 5. Use the existing coroutine system to display dialogue.
        // 1. Capture the basic context
        TurnTelemetryData topicLog = new TurnTelemetryData
        {
            SessionId = Transcriber.SessionID,
            PlayerTranscript = output.user_statement,
            EmotionalState = characterState.currentEmotionalState,
        };

        // 2. Populate Strategies
        topicLog.Stance = characterState.CurrentStance?.stanceName ?? "None";
        topicLog.CoreBeliefs = characterState.GetCurrentAssumptionsSnapshot();
        topicLog.ReactionTrigger = characterState.LastDeterminedReactionTrigger;
        // Replaces the reaction justification with the topic label and its count, so topical turns
        // can be told apart in telemetry.
        topicLog.ReactionJustification = $"Topical Question: {topicFlag} (Count: {askCount})";
        // The single "Topical_Override" entry stands in for strategy outcomes, which this path
        // does not compute.
        topicLog.StrategyOutcomes = new Dictionary<string, bool> { { "Topical_Override", true } };

        // Passes the default outcome tuple because the override line is shown instead. If
        // GetDialogueForTopic returns null or empty, the coroutine falls back to DisplayDialogue
        // with that default outcome.
        StartCoroutine(
            DisplayDialogueAfterDelay(
                animationDelay,
                output,
                default,
                topicLog,
                topicalDialogue
            )
        );
    }

    /// <summary>
    /// Coroutine to manage the timing between reaction animation and dialogue.
    /// </summary>
    private IEnumerator DisplayDialogueAfterDelay(
        float delay,
        LLMOutput output,
        (StrategyOutcome VPOutcome, StrategyOutcome DSOutcome) outcome,
        TurnTelemetryData turnLog,
        string overrideDialogue = null
    )
    {
        // The thinking indicator fades out before the reaction delay, so it is gone while the
        // reaction animation plays.
        SetThinkingIndicator(false, false);

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // Waits one more frame even when the delay is zero. The ending flag is checked after all
        // waits because an ending may have begun meanwhile.
        yield return null;

        if (experienceHasEnded)
            yield break;

        // --- THE CUE ---
        // Trigger the speaking animation AND the dialogue UI now, so they start together.
        Debug.Log("Delay finished. Triggering speaking animation and displaying dialogue.");

        // The speaking animation and the text start on the same frame.
        if (vivLiteAnimator != null)
        {
            vivLiteAnimator.StartSpeaking();
        }

        if (dialogueManager != null)
        {
            // A non-empty override line marks a topical turn; otherwise a line is chosen from the
            // strategy outcomes.
            if (!string.IsNullOrEmpty(overrideDialogue))
            {
                dialogueManager.DisplayTopicalDialogue(overrideDialogue);
            }
            else
            {
                dialogueManager.DisplayDialogue(output, outcome);
            }

            // --- SEND TELEMETRY ---
            if (TelemetryManager.Instance != null && turnLog != null)
            {
                // Add the chosen text to our pre-filled packet
                turnLog.ChosenResponse = dialogueManager.LastGeneratedDialogue;

                // --- DEBUG VISUALIZATION ---
                string json = Newtonsoft.Json.JsonConvert.SerializeObject(
                    turnLog,
                    Newtonsoft.Json.Formatting.Indented
                );
                // ChosenResponse is read after the display call, so it holds the line just set; if
                // that call returned early for missing UI, it still holds the previous line.
                Debug.Log($"Telemetry Snapshot for Turn:\n{json}");
                // ---------------------------

                TelemetryManager.Instance.SendTurnData(turnLog);
            }
        }

        // Wait for speech duration before stopping
        float speechDuration = 2.5f;
        // The speaking animation runs for a fixed 2.5 seconds whatever the length of the text.
        yield return new WaitForSeconds(speechDuration);

        if (vivLiteAnimator != null)
        {
            vivLiteAnimator.StopSpeaking();
        }

        Debug.Log("Dialogue finished. Ready for next input.");
    }

    /// <summary>
    /// Forwards with no telemetry record and no override, so the nested run shows standard dialogue
    /// and sends nothing.
    /// </summary>
    private IEnumerator DisplayDialogueAfterDelay(
        float delay,
        LLMOutput output,
        (StrategyOutcome VPOutcome, StrategyOutcome DSOutcome) outcome
    )
    {
        // Pass 'null' so the overload defaults to standard dialogue
        yield return DisplayDialogueAfterDelay(delay, output, outcome, null, null);
    }

    /// <summary>
    /// Toggles the visibility of the main settings/configuration panel.
    /// </summary>
    public void ToggleSettingsPanel()
    {
        // Without a panel reference, the error is logged and nothing is toggled.
        if (settingsPanel == null)
        {
            Debug.LogError("Settings Panel reference is not assigned in DemoManager!");
            return;
        }
        // Reads activeInHierarchy, so a panel under an inactive parent counts as hidden and is
        // switched on, though it stays invisible until the parent is active.
        bool isActive = settingsPanel.activeInHierarchy;
        settingsPanel.SetActive(!isActive);
    }

    // --- Audio Wrappers ---
    public void PlayUIClickSound()
    {
        // Does nothing when no AudioManager instance exists.
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlayUIClick();
        }
    }

    private void EndExperience(TerminalStateType endType)
    {
        // The flag is set first so that a dialogue coroutine resuming later stops at its ending
        // check.
        experienceHasEnded = true;
        Debug.Log($"--- EXPERIENCE ENDED: {endType} ---");
        isRunning = false;

        Transcriber transcriber = FindFirstObjectByType<Transcriber>();
        if (transcriber != null)
        {
            // Toggling stops an active recording only when one is running, so a stopped recorder
            // is not started again.
            if (transcriber.IsRecording)
                transcriber.ToggleRecording();
            transcriber.SetListeningIndicator(false, true);
        }

        SetThinkingIndicator(false, true);
        // Stops this component's pending dialogue and fade coroutines. Coroutines on
        // DialogueManager are not affected.
        StopAllCoroutines();

        // The stopped coroutine would otherwise have ended speaking after its 2.5 second wait, so
        // it is ended here.
        if (vivLiteAnimator != null)
            vivLiteAnimator.StopSpeaking();

        if (dialogueManager != null)
        {
            // ShowEnding clears the reply again immediately, which replaces this fade.
            dialogueManager.ClearCurrentDialogue(false);
            // Every type other than Calm shows the agitated message.
            string messageToShow =
                (endType == TerminalStateType.Calm) ? calmEndingMessage : agitatedEndingMessage;
            dialogueManager.ShowEnding(endType, messageToShow);
        }

        if (resetButtonObject != null)
        {
            resetButtonObject.SetActive(true);
        }
        if (userTranscriptionTextObject != null)
        {
            // The text is emptied before the object is hidden, so the last transcript is gone when
            // ResetExperience shows it again.
            userTranscriptionTextObject.GetComponentInChildren<TMP_Text>().text = "";
            userTranscriptionTextObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called by the reset button on the finale screen.
    /// </summary>
    public void ReturnToMainMenu()
    {
        // The menu music transition is requested before the scene load begins.
        if (AudioManager.instance != null)
        {
            AudioManager.instance.TransitionToMusic(AudioManager.instance.menuMusic);
        }

        // Load the Main Menu Scene
        SceneManager.LoadScene("MainMenuVR");
    }

    /// <summary>
    /// Undoes EndExperience and clears per-session state so a new player can start without
    /// reloading the scene.
    /// </summary>
    public void ResetExperience()
    {
        Debug.Log("--- RESETTING EXPERIENCE ---");

        // 1. Generate a new unique ID for the new user session
        Transcriber.SessionID = Guid.NewGuid().ToString();

        Debug.Log($"Session ID Reset: {Transcriber.SessionID}");

        // Guarded because Start creates the dictionary and may not have run yet.
        if (topicalQuestionCounts != null)
        {
            topicalQuestionCounts.Clear();
        }

        experienceHasEnded = false;

        if (characterState != null)
        {
            // Restores initialCharacterEmotion and the state's default stance.
            characterState.ResetState(initialCharacterEmotion, characterState.defaultStance);
        }

        if (emotionalStateSlider != null && characterState != null)
        {
            emotionalStateSlider.SetEmotionalState(characterState.currentEmotionalState);
        }

        if (dialogueManager != null)
        {
            dialogueManager.ClearCurrentDialogue(false);
            // Fades the ending panels out instead of cutting them.
            dialogueManager.HideEndings(false);
        }

        SetThinkingIndicator(false, true);
        FindFirstObjectByType<Transcriber>()?.SetListeningIndicator(false, true);

        if (resetButtonObject != null)
        {
            resetButtonObject.SetActive(false);
        }
        if (userTranscriptionTextObject != null)
        {
            // Shows the transcription object again after EndExperience hid it.
            userTranscriptionTextObject.SetActive(true);
        }

        isRunning = false;
        executionTime = 0f;

        Debug.Log("--- EXPERIENCE RESET COMPLETE ---");
    }

    public void QuitGame()
    {
        Debug.Log("QuitGame() called.");

        Application.Quit();
    }

    /// <summary>
    /// Fades the thinking indicator in or out, or sets it at once when immediate is true.
    /// </summary>
    public void SetThinkingIndicator(bool show, bool immediate = false)
    {
        if (thinkingIndicatorCanvasGroup == null)
        {
            Debug.LogWarning(
                "ThinkingIndicatorCanvasGroup is null in DemoManager.SetThinkingIndicator!",
                this
            );
            return;
        }

        // The thinking animation plays only when the indicator is shown.
        if (show && vivLiteAnimator != null)
        {
            vivLiteAnimator.TriggerThinkingAnimation();
        }

        // A running fade is stopped first so two fades never fight over the same alpha.
        if (thinkingFadeCoroutine != null)
        {
            StopCoroutine(thinkingFadeCoroutine);
        }

        if (immediate)
        {
            // Immediate mode also sets raycast blocking and interactivity, which the fade only
            // changes at its start or end.
            thinkingIndicatorCanvasGroup.alpha = show ? 1f : 0f;
            thinkingIndicatorCanvasGroup.blocksRaycasts = show;
            thinkingIndicatorCanvasGroup.interactable = show;
        }
        else
        {
            thinkingFadeCoroutine = StartCoroutine(
                FadeCanvasGroup(thinkingIndicatorCanvasGroup, show ? 1f : 0f, uiFadeDuration)
            );
        }
    }

    /// <summary>
    /// The fade turns interaction on at the start of a fade-in and off only at the end of a
    /// fade-out. For example, a fade over 0.3 seconds at 60 frames per second takes about 18
    /// frames. A duration of 0 skips the loop and sets the alpha directly, so no division by zero
    /// occurs.
    /// </summary>
    private IEnumerator FadeCanvasGroup(CanvasGroup cg, float targetAlpha, float duration)
    {
        if (cg == null)
            yield break;
        float currentTime = 0f;
        float startAlpha = cg.alpha;
        if (targetAlpha > 0)
        {
            cg.interactable = true;
            cg.blocksRaycasts = true;
        }
        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            cg.alpha = Mathf.Lerp(startAlpha, targetAlpha, currentTime / duration);
            yield return null;
        }
        cg.alpha = targetAlpha;
        if (targetAlpha == 0)
        {
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }
    }
}
