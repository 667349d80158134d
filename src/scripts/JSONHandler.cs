/*
 * A thin component wrapper that hands a JSON string to LLMOutput.ParseJsonFormat.
 */
using UnityEngine;

public class JSONHandler : MonoBehaviour
{
    public LLMOutput ParseJSON(string jsonString)
    {
        return LLMOutput.ParseJsonFormat(jsonString);
    }
}
