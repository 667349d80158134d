/*
 * A single persistent instance numbers each turn, stamps it with UTC time, serializes it to
 * indented JSON and posts it in a coroutine as a multipart form. The form carries the pass code
 * and Transcriber's SessionID, and the result is only logged.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class TelemetryManager : MonoBehaviour
{
    public static TelemetryManager Instance;

    [SerializeField] private SecretsConfig secrets;
    private int turnCounter = 0;

    void Awake()
    {
        if (Instance == null) { Instance = this; DontDestroyOnLoad(gameObject); }
        else { Destroy(gameObject); }

        // A reference assigned in the Inspector takes priority; otherwise the asset is loaded from
        // Resources at Secrets/Secrets.
        if (secrets == null) secrets = Resources.Load<SecretsConfig>("Secrets/Secrets");
    }

    public void SendTurnData(TurnTelemetryData data)
    {
        // The counter belongs to this manager and starts numbering at 1. It advances even when the
        // post is later skipped because the endpoint is empty.
        turnCounter++;
        data.TurnNumber = turnCounter;
        data.Timestamp = DateTime.UtcNow.ToString("o");
        // The "o" format gives a round-trip ISO 8601 UTC string.
        string jsonBody = JsonConvert.SerializeObject(data, Formatting.Indented);
        StartCoroutine(PostTelemetry(jsonBody));
    }

    private IEnumerator PostTelemetry(string jsonBody)
{
    // Read the endpoint directly from the config (Secrets)
    string url = secrets.telemetryEndpoint;

    if (string.IsNullOrEmpty(url)) 
    { 
        Debug.LogWarning("Telemetry: No logging endpoint defined."); 
        yield break; 
    }

    byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);

    // The JSON goes as a file part named telemetry, next to the same pass_code and session_id
    // fields that Transcriber sends.
    var formData = new List<IMultipartFormSection> {
        new MultipartFormDataSection("pass_code", secrets.passCode),
        new MultipartFormFileSection(
            "telemetry",
            bodyRaw,
            "user_audio.ogg",
            "audio/ogg"
        ),
        new MultipartFormDataSection("session_id", Transcriber.SessionID)
    };

    // The using block disposes the request once the response arrives, whether it succeeded or not.
    using (UnityWebRequest request = UnityWebRequest.Post(url, formData))
    {
        yield return request.SendWebRequest();
        if (request.result != UnityWebRequest.Result.Success)
            Debug.LogError($"Telemetry Failed: {request.error}");
        else
            Debug.Log("Telemetry sent successfully.");
    }
}
}
