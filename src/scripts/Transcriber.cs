/*
 * Records from the default microphone between two ToggleRecording calls, which come from the R
 * key, the Inspector debug toggle or other scripts. It then trims trailing silence, encodes the
 * clip as Ogg Vorbis and posts it with the pass code and session id, first to a transcription
 * endpoint and then to an analysis endpoint. The transcript goes to displayText and the analysis
 * JSON goes to DemoManager.HandleReply. Awake needs demoManagerRef and its SecretsConfig, or every
 * endpoint stays null. PauseInputForFeedback and ResumeInputAfterFeedback bracket a feedback
 * screen, stopping a recording in progress and later starting a new one.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections; // Required for IEnumerator
using System.Collections.Generic; // Required for List<IMultipartFormSection>
using TMPro; // Include TextMeshPro namespace
using System.IO;
using System;
using UnityEngine.SceneManagement;

public class Transcriber : MonoBehaviour
{
    // Unique ID for this play session
    public static string SessionID { get; set; }

    [Header("UI Feedback")]
    [Tooltip("TextMeshPro Text element to display transcription results or status.")]
    public TMP_Text displayText;

    [Tooltip("CanvasGroup for the 'Listening...' indicator.")]
    public CanvasGroup listeningIndicatorCanvasGroup;

    [Tooltip("Duration for UI fade animations in seconds.")]
    public float fadeDuration = 0.3f;

    /// <summary>
    /// Microphone.Start is called with looping off and this length in seconds, so the clip stops
    /// filling once it reaches this duration.
    /// </summary>
    [Header("Recording & Transcription Settings")]
    [Tooltip("Maximum recording duration in seconds.")]
    public int maxRecordingDuration = 3599;

    [Tooltip("Recording frequency in Hz.")]
    public int recordingFrequency = 48000;

    [Tooltip("Toggle to use the local endpoint.")]
    public bool useLocalEndpoint = true;

    /// <summary>
    /// Only ToggleRecording changes this; Update keeps inspectorRecordToggle equal to it so the two
    /// never toggle each other.
    /// </summary>
    public bool IsRecording { get; private set; } = false; // Public property for DemoManager access
    /// <summary>
    /// Makes UploadAndProcessAudio exit at once if an upload is already running.
    /// </summary>
    private bool isTranscribing = false;
    private AudioClip recordClip;
    /// <summary>
    /// Holds the trimmed copy between ToggleRecording and UploadAndProcessAudio, which destroys it
    /// after the first request.
    /// </summary>
    private AudioClip trimmedClip;

    // References
    [Header("References")]
    [Tooltip("Reference to the DemoManager to pass transcribed text.")]
    public DemoManager demoManagerRef;

    // UI Coroutine tracking
    private Coroutine activeListeningFadeCoroutine;

    [Header("Debug")]
    [SerializeField]
    [Tooltip("Toggle in Inspector to start/stop recording (for debugging).")]
    private bool inspectorRecordToggle = false;
    /// <summary>
    /// Remembers whether a pause interrupted a recording, so that ResumeInputAfterFeedback knows to
    /// start a new one.
    /// </summary>
    private bool wasRecordingWhenFeedbackOpened = false;
    private bool inputSystemPausedForFeedback = false;


    private string localEndpoint;
    private string transcribeEndpoint;
    private string analysisEndpoint;
    private string passCode;

    void Awake()
    {
        // SessionID is static, so it survives scene loads and only the first Transcriber creates
        // it; TelemetryManager sends the same value.
        if (string.IsNullOrEmpty(SessionID))
        {
            SessionID = System.Guid.NewGuid().ToString();
            Debug.Log($"<color=yellow>New Session Initialized. ID: {SessionID}</color>");
        }

        // Returning here leaves every endpoint and the pass code null, and the indicator is not
        // hidden.
        if (demoManagerRef == null || demoManagerRef.secrets == null)
        {
            Debug.LogError("DemoManager or its SecretsConfig is not assigned in Transcriber!", this);
            return;
        }

        localEndpoint = demoManagerRef.secrets.localEndpoint;
        transcribeEndpoint = demoManagerRef.secrets.transcribeEndpoint;
        Scene scene = SceneManager.GetActiveScene();

        
        // The scene name decides the analysis endpoint: any name containing Capulet uses the
        // Capulet endpoint, and every other name uses the Macbeth one.
        if (scene.name.Contains("Capulet"))
        {
            analysisEndpoint = demoManagerRef.secrets.analysisEndpointCapulet;
        } else {
            analysisEndpoint = demoManagerRef.secrets.analysisEndpointMacbeth;
        }
        passCode = demoManagerRef.secrets.passCode;

        SetListeningIndicator(false, true); // Ensure it's hidden initially
    }

    void Update()
    {
        if (inputSystemPausedForFeedback)
        {
            // While input is paused, Inspector edits are undone every frame, so they can neither
            // start a recording now nor fire later.
            if (inspectorRecordToggle != IsRecording) { inspectorRecordToggle = IsRecording; }
            return;
        }
        // Toggle recording with 'R'.
        if (Input.GetKeyDown(KeyCode.R))
        {
            ToggleRecording();
        }

        // ToggleRecording resyncs the Inspector toggle, so an R press in the same frame does not
        // also trigger this branch.
        if (inspectorRecordToggle != IsRecording)
        {
            ToggleRecording();
        }
    }

    public void ToggleRecording()
    {
        // Only starting is refused while paused. Stopping must still work, because
        // PauseInputForFeedback sets the flag before it calls this method to stop.
        if (inputSystemPausedForFeedback && !IsRecording)
        {
            Debug.Log("Transcriber: Recording attempted while input is paused for feedback. Ignoring.");
            inspectorRecordToggle = IsRecording; // Ensure Inspector toggle reflects actual state
            return;
        }
        IsRecording = !IsRecording;
        inspectorRecordToggle = IsRecording; // Sync inspector

        if (IsRecording)
        {
            Debug.Log("Recording started...");
            if (recordClip != null) // Clean up previous clip if any
            {
                Destroy(recordClip);
                recordClip = null;
            }
            // A null device selects the default microphone.
            recordClip = Microphone.Start(null, false, maxRecordingDuration, recordingFrequency);
            SetListeningIndicator(true);
        }
        else
        {
            Debug.Log("Recording stopped.");
            // The write position is read before the microphone ends; a position of zero is treated
            // as no capture, and the clip is discarded.
            int micPosition = Microphone.GetPosition(null);
            Microphone.End(null);
            SetListeningIndicator(false);

            if (recordClip == null)
            {
                Debug.LogWarning("Record clip was null after stopping. Nothing to process.");
                return;
            }
            if (micPosition == 0)
            {
                Debug.LogWarning("No audio captured or microphone position is zero. Not processing.");
                Destroy(recordClip);
                recordClip = null;
                return;
            }

            if (trimmedClip != null) // Clean up previous trimmed clip
            {
                Destroy(trimmedClip);
                trimmedClip = null;
            }

            // TrimClip returns a new clip, so recordClip is destroyed below whatever the outcome.
            trimmedClip = TrimClip(recordClip);

            // The thinking indicator is turned on here; UploadAndProcessAudio turns it off itself
            // only on failures.
            if (trimmedClip != null && trimmedClip.samples > 0)
            {
                demoManagerRef?.SetThinkingIndicator(true);
                StartCoroutine(UploadAndProcessAudio()); // This is the flow for real input
            }
            else
            {
                Debug.LogWarning("Trimmed clip is null or empty. Cannot transcribe.");
                if (displayText != null) displayText.text = "Couldn't capture audio clearly enough.";
                demoManagerRef?.SetThinkingIndicator(false);
            }

            // Always ensure recordClip is cleaned up after considering TrimClip
            if (recordClip != null)
            {
                Destroy(recordClip);
                recordClip = null;
            }
        }
    }

    public void SetListeningIndicator(bool show, bool immediate = false)
    {
        if (listeningIndicatorCanvasGroup == null) return;

        // Stopping the previous fade keeps two fades from writing alpha in the same frame.
        if (activeListeningFadeCoroutine != null)
        {
            StopCoroutine(activeListeningFadeCoroutine);
        }

        if (immediate)
        {
            listeningIndicatorCanvasGroup.alpha = show ? 1f : 0f;
            listeningIndicatorCanvasGroup.blocksRaycasts = show;
            listeningIndicatorCanvasGroup.interactable = show;
        }
        else
        {
            activeListeningFadeCoroutine = StartCoroutine(FadeCanvasGroup(listeningIndicatorCanvasGroup, show ? 1f : 0f, fadeDuration));
        }
    }

    private IEnumerator UploadAndProcessAudio()
    {
        // If an upload is still running, this call returns without sending the newer clip.
        if (isTranscribing)
        {
            yield break;
        }
        isTranscribing = true;
        Debug.Log("Transcriber: Starting audio upload and processing..."); // Main flow for real input

        if (trimmedClip == null || trimmedClip.samples == 0)
        {
            Debug.LogError("UploadAndProcessAudio: Trimmed clip is invalid!");
            isTranscribing = false;
            demoManagerRef?.SetThinkingIndicator(false);
            yield break;
        }

        // Encoding happens once, and both requests reuse the same form sections.
        byte[] audioBytes = OggVorbis.VorbisPlugin.GetOggVorbis(trimmedClip, 0.4f, 1024);

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pass_code", passCode),
            new MultipartFormFileSection("file", audioBytes, "user_audio.ogg", "audio/ogg"),
            new MultipartFormDataSection("session_id", SessionID)
        };

        List<UnityWebRequest> requests = new List<UnityWebRequest>();
        // useLocalEndpoint only switches the transcription target; analysis always goes to the
        // endpoint chosen by scene name.
        UnityWebRequest transcribeRequest = UnityWebRequest.Post(useLocalEndpoint ? localEndpoint : transcribeEndpoint, formData);
        UnityWebRequest analysisRequest = UnityWebRequest.Post(analysisEndpoint, formData);
        requests.Add(transcribeRequest);
        requests.Add(analysisRequest);

        // The requests run one after the other, transcription first, so the transcript is shown
        // before HandleReply runs. A failed request does not stop the next one from being sent.
        foreach (UnityWebRequest request in requests)
        {
            yield return request.SendWebRequest();
            isTranscribing = false;

            if (request.result != UnityWebRequest.Result.Success)
            {
                // Each failure shows the error text, hides the thinking indicator and triggers the
                // neutral animation.
                Debug.LogError($"Server Error (ASR+LLM Request): {request.error} (Code: {request.responseCode}) {request.url}");
                if (displayText != null) displayText.text = "Error connecting to server: " + request.error;
                demoManagerRef?.SetThinkingIndicator(false);
                demoManagerRef?.vivLiteAnimator?.TriggerNeutralAnimation();
            }
            else
            {
                if (request == transcribeRequest)
                {
                    Debug.Log("Server Success. Transcription Received: " + request.downloadHandler.text);
                    displayText.text = request.downloadHandler.text;
                }
                if (request == analysisRequest)
                {
                    string llmJson = request.downloadHandler.text;
                    Debug.Log("Server Success. LLM JSON Received: " + llmJson);
                    if (demoManagerRef != null)
                    {
                        demoManagerRef.HandleReply(llmJson); // This is called for real input
                    }
                    else
                    {
                        Debug.LogError("DemoManager reference not set in Transcriber!", this);
                    }
                }
            }
            request.Dispose();
            // The audio bytes are already encoded, so freeing the clip after the first request
            // does not affect the second.
            if (trimmedClip != null)
            {
                Destroy(trimmedClip);
                trimmedClip = null;
            }
        }
    }

    public static AudioClip TrimClip(AudioClip recordClip)
    {
        // Samples are interleaved, so the buffer holds the sample count times the channel count.
        float[] samples = new float[recordClip.samples * recordClip.channels];
        recordClip.GetData(samples, 0);

        int totalSamples = samples.Length;
        int startIndex = 0;
        int endIndex = -1;

        // Only the tail is trimmed: the scan runs backwards to the last sample that is not exactly
        // zero, and leading silence stays because startIndex is 0. Mono example: [0, 0.2, -0.1, 0,
        // 0] gives endIndex 2 and a three-sample clip, and all zeros returns null.
        for (int i = totalSamples - 1; i >= 0; i--) { if (samples[i] != 0f) { endIndex = i; break; } }
        if (endIndex < 0) return null; // Nothing but silence was recorded


        int newSampleCount = endIndex - startIndex + 1;
        float[] trimmedSamples = new float[newSampleCount];
        uint writeIndex = 0;
        for (int i = startIndex; i <= endIndex; i++)
        {
            trimmedSamples[writeIndex++] = samples[i];
        }

        // The new clip keeps the source channel count and frequency and is not streamed.
        AudioClip trimmedClip = AudioClip.Create("trimmed_clip", trimmedSamples.Length, recordClip.channels, recordClip.frequency, false);
        trimmedClip.SetData(trimmedSamples, 0);
        return trimmedClip;
    }

    public void PauseInputForFeedback()
    {
        // The flag is set before stopping. ToggleRecording still allows a stop while paused, and
        // the stopped audio is uploaded like any other recording.
        inputSystemPausedForFeedback = true;
        if (IsRecording)
        {
            wasRecordingWhenFeedbackOpened = true;
            Debug.Log("Transcriber: Input paused for feedback while recording. Stopping current recording.");
            ToggleRecording(); // This will stop the mic and set IsRecording = false
        }
        else
        {
            wasRecordingWhenFeedbackOpened = false;
            Debug.Log("Transcriber: Input paused for feedback. Was not recording.");
        }
        // Turn off the "Listening..." UI indicator
        SetListeningIndicator(false);
    }

    public void ResumeInputAfterFeedback()
    {
        // The flag is cleared first because ToggleRecording refuses to start while paused.
        // Restarting makes a new clip; the audio from before the pause has already been sent.
        inputSystemPausedForFeedback = false;
        if (wasRecordingWhenFeedbackOpened)
        {
            Debug.Log("Transcriber: Input resumed after feedback. Restarting recording.");
            ToggleRecording(); // This will start the mic again
        }
        else
        {
            Debug.Log("Transcriber: Input resumed after feedback. Was not recording prior.");
        }
        wasRecordingWhenFeedbackOpened = false; // Reset for next time
    }

    private IEnumerator FadeCanvasGroup(CanvasGroup cg, float targetAlpha, float duration)
    {
        if (cg == null) yield break;
        float currentTime = 0f;
        float startAlpha = cg.alpha;

        if (targetAlpha > 0f)
        {
            cg.alpha = startAlpha;
        }
        // Raycast blocking and interactivity switch at the start of the fade, so a fading-out
        // indicator stops catching clicks at once.
        cg.blocksRaycasts = targetAlpha > 0f;
        cg.interactable = targetAlpha > 0f;

        // With a duration of 0.3 and 0.1-second frames, alpha steps through one third, two thirds
        // and full. A zero duration skips the loop, and the final line sets the target alpha.
        while (currentTime < duration)
        {
            currentTime += Time.deltaTime;
            cg.alpha = Mathf.Lerp(startAlpha, targetAlpha, currentTime / duration);
            yield return null;
        }
        cg.alpha = targetAlpha;
    }
}
