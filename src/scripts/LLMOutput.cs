/*
 * Holds one analysis result and builds it from either comma-separated key:value text or JSON,
 * putting fixed defaults back wherever a label string is missing or empty. user_statement is the
 * one string the JSON path copies as it comes. hasRichData is true only when JSON deserialization
 * produced an object; the simple format, a JSON null and every exception leave it false.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

[System.Serializable]
public class LLMOutput
{
    public string violence_prevention_strategy = "none_detected";
    public string dramatic_strategy = "none_detected";
    public float confidence_score = 0.7f;
    public string tone = "Neutral";

    public bool challenges_authority;
    public bool contains_threat;
    public string question_flag = "none";
    public float question_match_score;
    public string question_match = "None";
    public string user_statement = "";
    public bool phrase_repetition;

    public bool hasRichData = false;

    /// <summary>
    /// Reads text such as violence_prevention: "calm", dramatic: stall. Keys match
    /// case-insensitively under either the short or the full name, surrounding quotes are stripped
    /// from values, and unknown keys are ignored. A value containing a comma is cut at that comma,
    /// because pairs are split on commas first.
    /// </summary>
    public static LLMOutput ParseSimpleStringFormat(string input)
    {
        LLMOutput output = new LLMOutput();
        output.hasRichData = false;
        if (string.IsNullOrWhiteSpace(input)) return output;

        string[] pairs = input.Split(',');
        foreach (string pair in pairs)
        {
            string trimmedPair = pair.Trim();
            int colonIndex = trimmedPair.IndexOf(':');
            // Requires text on both sides of the first colon: "a:" has colonIndex 1 and length 2,
            // so it is skipped, and so is ":b".
            if (colonIndex > 0 && colonIndex < trimmedPair.Length - 1)
            {
                string tacticKey = trimmedPair.Substring(0, colonIndex).Trim().ToLowerInvariant();
                string valueString = trimmedPair.Substring(colonIndex + 1).Trim();
                valueString = valueString.Trim('"');

                if (tacticKey == "violence_prevention" || tacticKey == "violence_prevention_strategy")
                {
                    output.violence_prevention_strategy = valueString;
                }
                else if (tacticKey == "dramatic" || tacticKey == "dramatic_strategy")
                {
                    output.dramatic_strategy = valueString;
                }
            }
        }

        // A value written as "" strips to empty and is set back to none_detected here.
        if (string.IsNullOrEmpty(output.violence_prevention_strategy)) output.violence_prevention_strategy = "none_detected";
        if (string.IsNullOrEmpty(output.dramatic_strategy)) output.dramatic_strategy = "none_detected";

        return output;
    }

    /// <summary>
    /// Deserializes into a temporary object, then copies it field by field so that empty strings
    /// get defaults. Keys absent from the JSON keep the field initializers of the temporary object,
    /// such as confidence_score 0.7.
    /// </summary>
    public static LLMOutput ParseJsonFormat(string jsonInput)
    {
        LLMOutput output = new LLMOutput();
        output.hasRichData = false;

        if (string.IsNullOrWhiteSpace(jsonInput))
        {
            Debug.LogWarning("LLMOutput.ParseJsonFormat received null or empty input.");
            return output;
        }

        try
        {
            // Use Newtonsoft.Json.JsonConvert to deserialize the JSON string
            LLMOutput parsed = JsonConvert.DeserializeObject<LLMOutput>(jsonInput);

            // Check if deserialization was successful
            if (parsed != null)
            {
                // Ensure defaults if fields are null/empty
                output.violence_prevention_strategy = string.IsNullOrEmpty(parsed.violence_prevention_strategy) ? "none_detected" : parsed.violence_prevention_strategy;
                output.dramatic_strategy = string.IsNullOrEmpty(parsed.dramatic_strategy) ? "none_detected" : parsed.dramatic_strategy;
                output.tone = string.IsNullOrEmpty(parsed.tone) ? "Neutral" : parsed.tone;
                output.challenges_authority = parsed.challenges_authority;
                output.contains_threat = parsed.contains_threat;
                output.question_flag = string.IsNullOrEmpty(parsed.question_flag) ? "none" : parsed.question_flag;
                output.question_match_score = parsed.question_match_score;
                output.question_match = string.IsNullOrEmpty(parsed.question_match) ? "None" : parsed.question_match;
                output.user_statement = parsed.user_statement; // Keep null or empty string as is
                output.confidence_score = parsed.confidence_score;
                output.phrase_repetition = parsed.phrase_repetition;
                // This flag is set here rather than copied, so a hasRichData key inside the JSON
                // has no effect.
                output.hasRichData = true;
            }
            else
            {
                 // Handle the case where JsonConvert.DeserializeObject returns null
                 // (e.g., if the input is the JSON literal null)
                 Debug.LogError($"Newtonsoft.Json failed to parse LLM output (returned null). Input: {jsonInput}");
            }

            return output;
        }
        catch (System.Exception ex) // Newtonsoft might throw different exceptions, Exception is generally safer
        {
            Debug.LogError($"Error parsing LLM JSON output: {ex.Message}\nInput JSON: {jsonInput}");
            // Any parse exception, whether malformed JSON or a type mismatch, yields a fresh
            // default object with hasRichData false.
            return new LLMOutput(); // Return default object on error
        }
    }

    public override string ToString()
    {
        // F2 rounds the score to two decimals, so 0.856 prints as 0.86.
        return $"LLMOutput(VP: {violence_prevention_strategy}, D: {dramatic_strategy}, Topic: {question_flag} ({question_match_score:F2}))";
    }
}
