/*
 * Picks a line of dialogue for a raised topic from the number of times it has been asked and the
 * current emotion value, then inserts the topic's name into that line. The first ask uses the
 * topic's own variation, and later asks use the two generic variations shared by all topics. Each
 * variation holds a calmer and an agitated string, split at 0.5.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class DialogueVariation
{
    /// <summary>
    /// Low is chosen for emotion below 0.5, and exactly 0.5 picks responseHigh.
    /// </summary>
    [Tooltip("Response when Macbeth's emotional state is < 0.5 (Calmer).")]
    [TextArea] public string responseLow;
    [Tooltip("Response when Macbeth's emotional state is >= 0.5 (Agitated).")]
    [TextArea] public string responseHigh;
}

[System.Serializable]
public class TopicalResponse
{
    /// <summary>
    /// Matched to the requested flag by exact, case-sensitive equality.
    /// </summary>
    public string topicFlag;
    public string topicDisplayName;
    [Tooltip("The unique dialogue for the FIRST time this topic is raised.")]
    public DialogueVariation firstResponse;
}

[CreateAssetMenu(fileName = "TopicalDialogueConfig", menuName = "Stay Thy Blade/Topical Dialogue Configuration", order = 1)]
public class TopicalDialogueConfig : ScriptableObject
{
    [Header("Unique Topic Responses")]
    [Tooltip("List of topics with their unique 'first ask' dialogue.")]
    public List<TopicalResponse> topicalResponses;

    [Header("Generic Repeated Responses")]
    [Tooltip("Generic response for the SECOND time any topic is asked.")]
    public DialogueVariation secondResponseGeneric;
    [Tooltip("Generic response for the THIRD+ time any topic is asked.")]
    public DialogueVariation annoyedResponseGeneric;

    [Header("Fallback")]
    [Tooltip("Fallback dialogue if a topic is flagged but not defined in the list above.")]
    public string defaultResponse = "My mind turns on such matters, yet clarity escapes me.";

    /// <summary>
    /// Gets the correct dialogue response based on the topic and how many times it has been asked.
    /// </summary>
    public string GetDialogueForTopic(string topicFlag, int askCount, float currentEmotion)
    {
        // Only the first entry with a given flag is ever used.
        var response = topicalResponses.FirstOrDefault(r => r.topicFlag == topicFlag);

        if (response == null)
        {
            Debug.LogWarning($"No dialogue configured for topic flag: '{topicFlag}'. Using default.");
            // The fallback is returned as stored, without formatting.
            return defaultResponse;
        }

        // An empty display name falls back to the raw flag as the inserted text.
        string topicName = !string.IsNullOrEmpty(response.topicDisplayName) ? response.topicDisplayName : topicFlag;

        // 1. Pick the variation for this ask count.
        DialogueVariation variationToUse;
        // Any count other than 1 or 2 uses the annoyed variation. That includes 0 and negative
        // counts as well as 3 and above.
        switch (askCount)
        {
            case 1:
                variationToUse = response.firstResponse;
                break;
            case 2:
                variationToUse = secondResponseGeneric;
                break;
            default:
                variationToUse = annoyedResponseGeneric;
                break;
        }

        // 2. Choose low/high by emotion and format the chosen string.
        string formatString = currentEmotion >= 0.5f ? variationToUse.responseHigh : variationToUse.responseLow;
        // The topic name fills {0}. Literal braces in a response must be doubled, or string.Format
        // throws.
        return string.Format(formatString, topicName);
    }
}
