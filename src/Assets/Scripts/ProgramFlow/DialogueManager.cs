/*
 * Shows the character's reply text and the two ending panels by fading CanvasGroups.
 * DisplayDialogue picks a line from the violence-prevention and dramatic Strategies based on the
 * outcome pair: hostile outcomes first, then neutral lines when nothing was detected, otherwise
 * one line keyed by strategy plus "_success" or "_failure". GetNextDialogue rotates through each
 * key's list using a per-key index, so the lines cycle instead of repeating. Each display stores
 * its text in LastGeneratedDialogue, fades the reply in and hides any ending panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class DialogueManager : MonoBehaviour
{
    [Header("Interactive Dialogue UI")]
    [Tooltip("CanvasGroup for the main interactive dialogue panel/text area.")]
    public CanvasGroup interactiveDialogueCanvasGroup;

    [Tooltip(
        "TextMeshPro Text element for displaying Macbeth's interactive responses."
    )]
    public TMP_Text interactiveDialogueText;

    [Header("Ending Dialogue UI")]
    [Tooltip("CanvasGroup for the 'Calm Ending' message panel.")]
    public CanvasGroup calmEndingCanvasGroup;

    [Tooltip("TextMeshPro Text element for the 'Calm Ending' message.")]
    public TMP_Text calmEndingText;

    [Tooltip("CanvasGroup for the 'Agitated Ending' message panel.")]
    public CanvasGroup agitatedEndingCanvasGroup;

    [Tooltip("TextMeshPro Text element for the 'Agitated Ending' message.")]
    public TMP_Text agitatedEndingText;

    [Header("Settings")]
    [Tooltip("Duration for UI fade animations in seconds.")]
    public float fadeDuration = 0.3f;

    /// <summary>
    /// Handles to the current reply fade and ending fade-in, so a new fade can stop the one in
    /// progress.
    /// </summary>
    private Coroutine activeInteractiveFadeCoroutine;
    private Coroutine activeEndingFadeCoroutine;
    /// <summary>
    /// Inserted between two joined lines when AppendDialogue is asked to bridge.
    /// </summary>
    private readonly string[] bridgingPhrases = new string[]
    {
        " That said, ",
        " However, ",
        " On the other hand, ",
        " Yet, ",
    };

    /// <summary>
    /// The next position to read in each dialogue key's list.
    /// </summary>
    private Dictionary<string, int> dialogueIndices = new Dictionary<string, int>();

    public Strategies dramaticStrategies;
    public Strategies violencePreventionStrategies;

    /// <summary>
    /// Set by both display methods; callers read it after displaying to learn the exact text shown.
    /// </summary>
    public string LastGeneratedDialogue { get; private set; }

    void Start()
    {
        InitializeDialogueUI();
    }

    /// <summary>
    /// All three panels start hidden and non-interactive.
    /// </summary>
    private void InitializeDialogueUI()
    {
        SetCanvasGroupState(interactiveDialogueCanvasGroup, 0f, false);
        SetCanvasGroupState(calmEndingCanvasGroup, 0f, false);
        SetCanvasGroupState(agitatedEndingCanvasGroup, 0f, false);
    }

    // --- DISPLAY DIALOGUE ---
    public void DisplayDialogue(
        LLMOutput output,
        (StrategyOutcome VPOutcome, StrategyOutcome DSOutcome) outcome
    )
    {
        if (interactiveDialogueText == null || interactiveDialogueCanvasGroup == null)
        {
            Debug.LogError(
                "Interactive dialogue UI elements not assigned in DialogueManager!",
                this
            );
            return;
        }

        // Handle "None Detected"
        string dialogueToShow = ""; // Reset Text

        // 1. Prioritize Hostile/Forceful Reactions (Failures) regardless of strategy checks
        if (outcome.VPOutcome == StrategyOutcome.HOSTILE)
        {
            // A hostile turn first tries the raw strategy name as its key (with no outcome
            // suffix), then "hostile_reaction", and uses the hard-coded line only if both lists
            // are empty.
            string selectedStrategyKey = output.violence_prevention_strategy;
            List<string> candidateDialogues = violencePreventionStrategies.GetDialogues(selectedStrategyKey);

            if (candidateDialogues == null || candidateDialogues.Count == 0)
            {
                selectedStrategyKey = "hostile_reaction";
                candidateDialogues = violencePreventionStrategies.GetDialogues(selectedStrategyKey);
            }

            if (candidateDialogues != null && candidateDialogues.Count > 0)
            {
                dialogueToShow = GetNextDialogue(selectedStrategyKey, candidateDialogues);
            }
            else
            {
                 dialogueToShow = "You dare speak to me with such tongue?";
            }
        }
        // 2. Handle NO STRATEGY DETECTED state
        else if (outcome.VPOutcome == StrategyOutcome.NONE_DETECTED && outcome.DSOutcome == StrategyOutcome.NONE_DETECTED)
        {
            // Use the special "none_detected" strategy
            List<string> neutralDialogues = violencePreventionStrategies.GetDialogues("none_detected");
            // When this list is missing or empty, GetNextDialogue returns "" and an empty reply is
            // shown.
            dialogueToShow = GetNextDialogue("none_detected", neutralDialogues);
        }
        // 3. Handle Standard Combinations
        else
        {
            // At most one line is added: a detected dramatic strategy wins over the
            // violence-prevention one. For example, dramatic SUCCESS with prevention FAILURE uses
            // only the dramatic key ending in "_success".
            if (outcome.DSOutcome != StrategyOutcome.NONE_DETECTED)
            {
                AppendDialogue(
                    output.dramatic_strategy,
                    outcome.DSOutcome,
                    false,
                    false,
                    ref dialogueToShow
                );
            }
            else if (outcome.VPOutcome != StrategyOutcome.NONE_DETECTED)
            {
                AppendDialogue(
                    output.violence_prevention_strategy,
                    outcome.VPOutcome,
                    true,
                    false,
                    ref dialogueToShow
                );
            }
        }

        // Final display logic
        LastGeneratedDialogue = dialogueToShow;
        interactiveDialogueText.text = dialogueToShow;
        Debug.Log($"Macbeth's reply: {dialogueToShow}");

        // Restarting the fade from the current alpha lets a new reply interrupt a fade-out that is
        // still running.
        if (activeInteractiveFadeCoroutine != null)
            StopCoroutine(activeInteractiveFadeCoroutine);
        activeInteractiveFadeCoroutine = StartCoroutine(
            FadeCanvasGroup(interactiveDialogueCanvasGroup, 1f, fadeDuration)
        );
        // Endings are hidden quickly so they never overlap a reply.
        HideEndings(true);
    }

    private string GetNextDialogue(string key, List<string> options)
    {
        // Returns an empty string for a missing or empty list.
        if (options == null || options.Count == 0) return "";

        if (!dialogueIndices.ContainsKey(key))
        {
            dialogueIndices[key] = 0;
        }

        int index = dialogueIndices[key];
        string result = options[index];

        // With 3 options the index runs 0, 1, 2, 0, so each key cycles through its lines in order.
        dialogueIndices[key] = (index + 1) % options.Count;
        return result;
    }

    private void AppendDialogue(
        string strategy,
        StrategyOutcome outcome,
        bool isViolencePrevention,
        bool useBridge,
        ref string dialogue
    )
    {
        // Any outcome other than SUCCESS maps to the "_failure" key.
        string outcomeSuffix = outcome == StrategyOutcome.SUCCESS ? "_success" : "_failure";
        // The key returned here is critical. It matches the Strategy+Outcome tag (e.g. "tactic_success")
        string key = strategy + outcomeSuffix;
        List<string> options = (isViolencePrevention
            ? violencePreventionStrategies
            : dramaticStrategies
        ).GetDialogues(key);
        
        if (options.Count > 0)
        {
            string newDialogue = GetNextDialogue(key, options);
            // Strips one pair of surrounding double quotes, so a stored line "\"Hi\"" is shown as
            // Hi.
            if (newDialogue.StartsWith("\"") && newDialogue.EndsWith("\""))
            {
                newDialogue = newDialogue.Substring(1, newDialogue.Length - 2);
            }

            if (string.IsNullOrEmpty(dialogue)) dialogue += newDialogue;
            else if (useBridge)
            {
                string bridge = bridgingPhrases[Random.Range(0, bridgingPhrases.Length)];
                if (newDialogue.Length > 0) newDialogue = char.ToLower(newDialogue[0]) + newDialogue.Substring(1);
                dialogue += bridge + newDialogue;
            }
            else
            {
                // Without a bridge, lines are joined with a single space.
                dialogue += " " + newDialogue;
            }
        }
    }

    /// <summary>
    /// Shows a line chosen by the caller as it is, with no key lookup or rotation.
    /// </summary>
    public void DisplayTopicalDialogue(string dialogueLine)
    {
        if (interactiveDialogueText == null || interactiveDialogueCanvasGroup == null)
        {
            Debug.LogError(
                "Interactive dialogue UI elements not assigned in DialogueManager!",
                this
            );
            return;
        }

        LastGeneratedDialogue = dialogueLine;
        interactiveDialogueText.text = dialogueLine;
        Debug.Log($"Macbeth's topical reply: {dialogueLine}");

        if (activeInteractiveFadeCoroutine != null)
            StopCoroutine(activeInteractiveFadeCoroutine);
        activeInteractiveFadeCoroutine = StartCoroutine(
            FadeCanvasGroup(interactiveDialogueCanvasGroup, 1f, fadeDuration)
        );
        HideEndings(true);
    }

    public void ClearCurrentDialogue(bool immediate = false)
    {
        if (interactiveDialogueCanvasGroup == null)
            return;
        if (activeInteractiveFadeCoroutine != null)
            StopCoroutine(activeInteractiveFadeCoroutine);
        // When immediate is true, the 0.01 second fade is shorter than one frame at 60 frames per
        // second, so the panel is gone after a single frame.
        activeInteractiveFadeCoroutine = StartCoroutine(
            FadeCanvasGroup(
                interactiveDialogueCanvasGroup,
                0f,
                immediate ? 0.01f : fadeDuration
            )
        );
    }

    public void ShowEnding(TerminalStateType endType, string message)
    {
        // Clears the reply at once. Only the matching ending is faded in while the other snaps
        // hidden; a type that is neither Calm nor Agitated shows no ending at all.
        ClearCurrentDialogue(true);

        CanvasGroup targetCanvasGroup = null;
        TMP_Text targetTextElement = null;

        if (endType == TerminalStateType.Calm)
        {
            targetCanvasGroup = calmEndingCanvasGroup;
            targetTextElement = calmEndingText;
            SetCanvasGroupState(agitatedEndingCanvasGroup, 0f, false);
        }
        else if (endType == TerminalStateType.Agitated)
        {
            targetCanvasGroup = agitatedEndingCanvasGroup;
            targetTextElement = agitatedEndingText;
            SetCanvasGroupState(calmEndingCanvasGroup, 0f, false);
        }

        if (targetCanvasGroup != null && targetTextElement != null)
        {
            targetTextElement.text = message;
            if (activeEndingFadeCoroutine != null)
                StopCoroutine(activeEndingFadeCoroutine);
            activeEndingFadeCoroutine = StartCoroutine(
                FadeCanvasGroup(targetCanvasGroup, 1f, fadeDuration)
            );
        }
    }

    public void HideEndings(bool immediate = false)
    {
        // Stops a pending ending fade-in so it cannot bring a panel back while it is being hidden.
        if (activeEndingFadeCoroutine != null)
            StopCoroutine(activeEndingFadeCoroutine);

        float duration = immediate ? 0.01f : fadeDuration;

        // Only panels that are at least partly visible are faded out.
        if (calmEndingCanvasGroup != null && calmEndingCanvasGroup.alpha > 0)
            StartCoroutine(FadeCanvasGroup(calmEndingCanvasGroup, 0f, duration));
        if (agitatedEndingCanvasGroup != null && agitatedEndingCanvasGroup.alpha > 0)
            StartCoroutine(FadeCanvasGroup(agitatedEndingCanvasGroup, 0f, duration));
    }

    private void SetCanvasGroupState(
        CanvasGroup cg,
        float alpha,
        bool interactableAndBlocksRaycasts
    )
    {
        // Sets the alpha, interactivity and raycast blocking together in one step, with no fade.
        if (cg != null)
        {
            cg.alpha = alpha;
            cg.interactable = interactableAndBlocksRaycasts;
            cg.blocksRaycasts = interactableAndBlocksRaycasts;
        }
    }

    /// <summary>
    /// Works the same way as DemoManager's fade: interaction turns on at the start of a fade-in and
    /// off at the end of a fade-out, and a zero duration sets the target alpha at once.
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
