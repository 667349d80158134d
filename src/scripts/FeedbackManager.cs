/*
 * Opening the panel pauses transcriber input, records the character's emotion, stance and last
 * reaction as a context string, and fades the panel in through a CanvasGroup. Submitting closes
 * the file logger's writer, reads the log file and stages it as an attachment. It then creates a
 * Unity Gaming Services user report with a summary, the description and the context metadata,
 * sends it, and reopens the writer in the send callback. The panel closes and input resumes right
 * after the report is queued, without waiting for the upload. When the services are unavailable,
 * the feedback is only written to the console.
 */
using System; // For DateTime
using System.Collections; // For Coroutine
using System.IO; // For File operations for log attachment
using TMPro;
using Unity.Services.Core; // Ensure UGS Core is used
using Unity.Services.UserReporting; // For IUserReporting and Attachment
using UnityEngine;
using UnityEngine.UI;

public class FeedbackManager : MonoBehaviour
{
    #region UI References
    [Header("UI References")]
    public GameObject feedbackPanelObject;
    public TMP_InputField userDescriptionInput;
    public Button submitFeedbackButton;
    public Button cancelFeedbackButton;
    public Button openFeedbackButton;
    public TMP_Text contextDisplay;
    #endregion

    #region System References
    [Header("System References")]
    public Transcriber transcriberRef;       
    public FileLogger fileLoggerRef;      
    #endregion

    #region Private State & Options
    // Panel Fade Options
    public float fadeDuration = 0.3f;
    /// <summary>
    /// The panel GameObject stays active at all times. Visibility is controlled only through alpha,
    /// interactable and blocksRaycasts.
    /// </summary>
    private CanvasGroup feedbackPanelCanvasGroup;
    /// <summary>
    /// Kept so that a new fade can stop the current one. Without this, two fades would fight over
    /// alpha.
    /// </summary>
    private Coroutine activeFadeCoroutine;
    /// <summary>
    /// Rebuilt on each open. SubmitFeedback adds notes about log attachment problems to it.
    /// </summary>
    private string currentContext = "";
    #endregion

    #region Unity Lifecycle
    void Start()
    {
        // contextDisplay is not required here. It is checked before each use instead.
        if (feedbackPanelObject == null || userDescriptionInput == null || submitFeedbackButton == null || cancelFeedbackButton == null || openFeedbackButton == null)
        {
            Debug.LogError("FeedbackManager: One or more UI references are not assigned!", this);
            enabled = false;
            return;
        }

        feedbackPanelCanvasGroup = feedbackPanelObject.GetComponent<CanvasGroup>();
        if (feedbackPanelCanvasGroup == null)
        {
            Debug.LogError("FeedbackManager: FeedbackPanelObject is missing a CanvasGroup component!", this);
            feedbackPanelObject.SetActive(false); // Fallback
            enabled = false;
            return;
        }
        // Coroutines cannot start on an inactive GameObject, so the panel stays active and is made
        // invisible and click-through instead.
        feedbackPanelObject.SetActive(true); // Ensure GameObject is active for coroutines
        feedbackPanelCanvasGroup.alpha = 0f;
        feedbackPanelCanvasGroup.interactable = false;
        feedbackPanelCanvasGroup.blocksRaycasts = false;

        // Button Listeners
        openFeedbackButton.onClick.AddListener(OpenFeedbackPanel);
        submitFeedbackButton.onClick.AddListener(SubmitFeedback);
        cancelFeedbackButton.onClick.AddListener(CloseFeedbackPanelAndResume);

        // Auto-populate references
        if (transcriberRef == null)
        {
            // Both lookups are optional. Later calls go through null checks or "?.", so a missing
            // Transcriber or FileLogger only removes pausing or the log attachment.
            transcriberRef = FindFirstObjectByType<Transcriber>();
            if (transcriberRef == null) Debug.LogWarning("FeedbackManager: Transcriber reference not set and not found.", this);
        }
        if (fileLoggerRef == null)
        {
            fileLoggerRef = FindFirstObjectByType<FileLogger>();
            if (fileLoggerRef == null) Debug.LogWarning("FeedbackManager: FileLogger reference not set and not found! Cannot attach log extracts to feedback.", this);
        }
    }
    #endregion

    #region Panel Handling
    /// <summary>
    /// Opens the feedback UI panel, pausing the simulation to allow the user to report issues or provide qualitative feedback.
    /// </summary>
    public void OpenFeedbackPanel()
    {
        transcriberRef?.PauseInputForFeedback();
        
        // Looked up on every open. If no character state exists, the emotion prints as empty and
        // the stance and reaction print as "N/A".
        VivLiteCharacterState charState = FindFirstObjectByType<VivLiteCharacterState>();
        currentContext = $"Interaction Snapshot at {DateTime.Now.ToLongTimeString()}\n" +
                         $"Emotion: {charState?.currentEmotionalState:F2}, Stance: {charState?.CurrentStance?.stanceName ?? "N/A"}\n" +
                         $"Last Reaction: {charState?.LastDeterminedReactionTrigger ?? "N/A"}"; 
        if (contextDisplay != null) contextDisplay.text = "Context:\n" + currentContext;

        Debug.Log("Opening feedback panel. Log file will be attached on submit.");
        if (feedbackPanelCanvasGroup != null) 
        { 
            // Stops any fade-out that is still running, so the fade-in starts from the current
            // alpha without fighting it.
            if (activeFadeCoroutine != null) StopCoroutine(activeFadeCoroutine);
            activeFadeCoroutine = StartCoroutine(FadeFeedbackPanel(true));
        }
    }

    /// <summary>
    /// Bundles the log files, description, and system telemetry into a UGS Report, sending the feedback directly to backend validation.
    /// </summary>
    public void SubmitFeedback()
    {
        string userDescription = userDescriptionInput.text;

        // Blank or whitespace-only text is rejected, and the panel stays open for editing.
        if (string.IsNullOrWhiteSpace(userDescription)) {
            Debug.LogWarning("User feedback description is empty. Nothing to submit.");
            return;
        }

        // Without the services, the feedback is written to the console, and the panel is cleared
        // and closed so input resumes.
        if (!UGSInitializer.ServicesInitialized || UserReportingService.Instance == null) {
            Debug.LogWarning("UGS not initialized or User Reporting Service not available. Cannot submit report.");
            Debug.Log($"--- USER FEEDBACK (UGS FAILED or UNAVAILABLE) ---\nContext: {currentContext}\nUser Description: {userDescription}\n----------------------");
            userDescriptionInput.text = ""; 
            CloseFeedbackPanelAndResume();
            return;
        }

        IUserReporting urs = UserReportingService.Instance; // Use the global instance

        string reportSummary = "Macbeth Interaction Feedback - " + DateTime.Now.ToShortDateString();
        // The attachment name carries a timestamp to the second, so reports sent in different
        // seconds get different file names.
        string logFileNameForAttachment = $"MacbethLog_{DateTime.Now:yyyyMMddHHmmss}.txt";
        byte[] logFileBytes = null;
        string currentLogFullPath = null;

        // Get and read log file data from FileLogger
        if (fileLoggerRef != null)
        {
            // The writer is closed so the file can be read whole. It is reopened only in the send
            // callback, so the file logger's writer stays closed until the upload reports back.
            fileLoggerRef.CloseLogWriterForAttachment(); 
            currentLogFullPath = fileLoggerRef.GetCurrentLogFilePath();
            if (!string.IsNullOrEmpty(currentLogFullPath) && File.Exists(currentLogFullPath))
            {
                try
                {
                    logFileBytes = File.ReadAllBytes(currentLogFullPath);
                    Debug.Log($"Log file '{currentLogFullPath}' read for attachment ({logFileBytes?.Length ?? 0} bytes).");
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to read log file for attachment: {e.Message}");
                    // Read errors are added to the context string, so they travel with the report
                    // as metadata.
                    currentContext += $"\n[Error attaching log: {e.Message}]";
                }
            }
            else { 
                currentContext += $"\n[Log file not found for attachment]";
            }
        }
        else { 
            currentContext += "\n[FileLogger reference not available for log attachment]";
        }

        // A missing or zero-byte log is not attached. The report is still sent.
        if (logFileBytes != null && logFileBytes.Length > 0) {
            urs.AddAttachmentToReport("SessionLog", logFileNameForAttachment, logFileBytes, "text/plain"); 
            Debug.Log($"Attachment '{logFileNameForAttachment}' STAGED for user report.");
        } else {
            Debug.LogWarning("No log file data to stage for attachment, or failed to read log file.");
        }
        
        // The attachment is staged before the report is created. Summary, description and metadata
        // are set inside the creation callback, which reads the currentContext field at the moment
        // it runs.
        urs.CreateNewUserReport(() => { 
            Debug.Log("UGS: New user report object created/finalized by service.");
            urs.SetReportSummary(reportSummary);
            urs.SetReportDescription(userDescription); 
            urs.AddMetadata("Interaction Context", currentContext);
            urs.AddMetadata("User Detailed Feedback", userDescription);

            Debug.Log("UGS: Sending user report...");
            urs.SendUserReport(
                (float progress) => { Debug.Log($"UGS User Report Upload Progress: {progress * 100:F0}%"); },
                (bool success) => { 
                    if (success) Debug.Log("User report (with attachment if staged) submitted successfully!");
                    else {
                        Debug.LogError("Failed to submit user report (with attachment).");
                        Debug.Log($"--- USER FEEDBACK (UGS SUBMISSION FAILED) ---\nContext: {currentContext}\nUser Description: {userDescription}\n----------------------");
                    }
                    // Runs on both success and failure, so logging resumes whatever the upload
                    // result.
                    fileLoggerRef?.ReopenLogWriterAfterAttachment(); 
                }
            );
        });

        // Runs as soon as the report is queued, before the asynchronous callbacks finish.
        userDescriptionInput.text = ""; 
        CloseFeedbackPanelAndResume(); 
        Debug.Log("Feedback submission process initiated.");
    }

    public void CloseFeedbackPanelAndResume()
    {
        Debug.Log("Closing feedback panel and resuming input.");
        if (feedbackPanelCanvasGroup != null) { 
            if (activeFadeCoroutine != null) StopCoroutine(activeFadeCoroutine);
            activeFadeCoroutine = StartCoroutine(FadeFeedbackPanel(false));
        }
        // The input is cleared on cancel as well, so a reopened panel always starts empty.
        userDescriptionInput.text = "";
        transcriberRef?.ResumeInputAfterFeedback();
    }
    
    /// <summary>
    /// Fades from the current alpha, so an interrupted fade continues smoothly. Clicks are enabled
    /// at the start of a fade-in and disabled only at the end of a fade-out. With a fadeDuration of
    /// 0, the loop is skipped and alpha jumps straight to the target.
    /// </summary>
    private IEnumerator FadeFeedbackPanel(bool fadeIn)
    {
        if (feedbackPanelCanvasGroup == null) yield break;
        float targetAlpha = fadeIn ? 1f : 0f;
        if (targetAlpha > 0) { feedbackPanelCanvasGroup.interactable = true; feedbackPanelCanvasGroup.blocksRaycasts = true; }
        float currentTime = 0; float startAlpha = feedbackPanelCanvasGroup.alpha;
        while (currentTime < fadeDuration) {
            currentTime += Time.deltaTime;
            // Mathf.Lerp clamps t to 1, so the last frame can overshoot fadeDuration without
            // pushing alpha past the target.
            feedbackPanelCanvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, currentTime / fadeDuration);
            yield return null;
        }
        feedbackPanelCanvasGroup.alpha = targetAlpha;
        if (targetAlpha == 0) { feedbackPanelCanvasGroup.interactable = false; feedbackPanelCanvasGroup.blocksRaycasts = false; }
    }
    #endregion

    #region Cleanup
    /// <summary>
    /// Removes the listeners added in Start, only for buttons that still exist.
    /// </summary>
    void OnDestroy()
    {
        if (openFeedbackButton != null) openFeedbackButton.onClick.RemoveListener(OpenFeedbackPanel);
        if (submitFeedbackButton != null) submitFeedbackButton.onClick.RemoveListener(SubmitFeedback);
        if (cancelFeedbackButton != null) cancelFeedbackButton.onClick.RemoveListener(CloseFeedbackPanelAndResume);
    }
    #endregion
}
