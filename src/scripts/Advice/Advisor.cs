/*
 * Chooses an advice endpoint from the character name when the component starts, wires up the ask
 * and close buttons, and starts with the advice window hidden. Asking shows the window and starts
 * a coroutine that posts the pass code and the transcriber session id as multipart form data. The
 * coroutine then shows the "advice" field of the JSON reply, or a fallback message. The
 * isRequesting flag and the disabled ask button keep a second request from starting while one is
 * pending.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Advisor : MonoBehaviour
{
    [Header("Configuration")]
    [Tooltip("Reference to the secrets config to get the endpoint URL.")]
    public SecretsConfig secrets;

    [Header("Feedback")]
    [Tooltip("Message shown while waiting for response.")]
    public string loadingMessage = "Listening to the shadows...";
    [Tooltip("Message shown on error.")]
    public string errorMessage = "The spirits are silent.";

    public string characterName; // "Macbeth" or "Capulet"
    /// <summary>
    /// Set only in Start. It stays null when the character is unknown or secrets is missing, and
    /// RequestAdvice then reports a configuration error.
    /// </summary>
    private string adviceEndpoint;

    /// <summary>
    /// Handles the deserialization of the JSON payload returned by the advice endpoint.
    /// </summary>
    [System.Serializable]
    private class AdviceResponse
    {
        public string advice;
    }

    [Header("UI References")]
    [Tooltip("The text component where the advice will be displayed.")]
    public TMP_Text adviceText;
    [Tooltip("The button used to request advice.")]
    public Button askButton;
    [Tooltip("Button inside the advice window to close it.")]
    public Button closeButton;
    [Tooltip("Optional: The visual representation of the advisor (can be animated/toggled).")]
    public GameObject advisorVisuals;
    [Tooltip("The frame/bubble containing the advice text. If null, script attempts to find the parent of AdviceText.")]
    public GameObject adviceWindow;
    [Tooltip("The scroll rect to control scrolling.")]
    public ScrollRect adviceScrollRect;

    /// <summary>
    /// True from the first line of FetchAdviceRoutine until that coroutine finishes, on both
    /// success and failure.
    /// </summary>
    private bool isRequesting = false;

    private void Start()
    {
        // Determine endpoint based on character name
        if (characterName == "Macbeth")
        {
            adviceEndpoint = secrets != null ? secrets.adviceEndpointMacbeth : null;
        }
        else if (characterName == "Capulet")
        {
            adviceEndpoint = secrets != null ? secrets.adviceEndpointCapulet : null;
        }
        else
        {
            Debug.LogError($"Advisor: Unknown character '{characterName}'. Cannot determine advice endpoint.");
            if (adviceText)
            {
                adviceText.text = "Configuration Error.";
            }
            // This early return happens before the buttons are wired and before HideAdvice runs,
            // so the ask button does nothing and the window keeps whatever visibility the scene
            // gave it.
            return;
        }

        if (askButton)
        {
            askButton.onClick.AddListener(RequestAdvice);
        }

        if (closeButton)
        {
            closeButton.onClick.AddListener(HideAdvice);
        }

        // A missing SecretsConfig is only logged here. Setup continues, and RequestAdvice refuses
        // to send later.
        if (secrets == null)
        {
            Debug.LogError("Advisor: SecretsConfig is not assigned!", this);
        }

        // Auto-detect window if not assigned
        if (adviceWindow == null && adviceText != null && adviceText.transform.parent != null)
        {
            // Falls back to the text's direct parent, so the text should sit directly inside the
            // bubble it belongs to.
            adviceWindow = adviceText.transform.parent.gameObject;
        }

        // Default to hidden
        HideAdvice();
    }

    /// <summary>
    /// Hides the advice window and the close button, isolating the advisor visually until it is requested.
    /// </summary>
    public void HideAdvice()
    {
        if (adviceWindow)
        {
            adviceWindow.SetActive(false);
        }
        if (closeButton)
        {
            closeButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the advice window and initiates the web request to fetch contextual strategic advice from the backend.
    /// </summary>
    public void RequestAdvice()
    {
        if (adviceWindow)
        {
            adviceWindow.SetActive(true);
        }
        if (closeButton)
        {
            closeButton.gameObject.SetActive(true);
        }

        // The window is shown before this guard, so a repeat click during a pending request still
        // reopens the panel but does not send a second request.
        if (isRequesting)
        {
            return;
        }

        // secrets is checked again because the coroutine reads secrets.passCode. An empty endpoint
        // also stops the request here.
        if (secrets == null || string.IsNullOrEmpty(adviceEndpoint))
        {
            Debug.LogError("Advisor: Endpoint is missing or empty.");
            if (adviceText)
            {
                adviceText.text = "Configuration Error.";
            }
            return;
        }

        StartCoroutine(FetchAdviceRoutine());
    }

    private IEnumerator FetchAdviceRoutine()
    {
        // StartCoroutine runs this body at once up to the first yield, so the flag is already set
        // when RequestAdvice returns.
        isRequesting = true;
        if (askButton)
        {
            askButton.interactable = false;
        }

        if (adviceText)
        {
            adviceText.text = loadingMessage;
        }

        // Capture config BEFORE the wait (in case it changes? unlikely, but safe practice)
        string endpoint = adviceEndpoint;
        // The static session id is read once, so the request carries whichever session was current
        // when the request started.
        string sessionID = Transcriber.SessionID;
        string passCode = secrets.passCode;

        Debug.Log($"Advisor: Requesting advice from {endpoint} using session {sessionID}...");
        var formData = new System.Collections.Generic.List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pass_code", passCode),
            new MultipartFormDataSection("session_id", sessionID)
        };
        
        // The using block disposes the request after the reply is handled. The response text must
        // therefore be read inside the block.
        using (UnityWebRequest request = UnityWebRequest.Post(endpoint, formData))
        {
            yield return request.SendWebRequest();

            // Any result other than Success, such as a connection error or an HTTP error status,
            // shows errorMessage and skips the parsing step.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"Advisor: Request failed. Error: {request.error}");
                if (adviceText)
                {
                    adviceText.text = errorMessage;
                }
            }
            else
            {
                // Parse JSON
                string jsonResponse = request.downloadHandler.text;
                Debug.Log($"Advisor: Response received: {jsonResponse}");
                ApplyAdvice(jsonResponse);
            }
        }

        // Reached after both branches, which re-enables asking whether the request succeeded or
        // failed.
        isRequesting = false;
        if (askButton)
        {
            askButton.interactable = true;
        }
    }

    private void ApplyAdvice(string json)
    {
        // Without a text target there is nothing to show. This return also skips the scroll reset
        // below.
        if (adviceText == null)
        {
            return;
        }

        try
        {
            // JsonUtility fills only the matching "advice" key. A missing key leaves the field
            // null and leads to the fallback line, while malformed JSON throws and shows
            // errorMessage.
            AdviceResponse response = JsonUtility.FromJson<AdviceResponse>(json);
            if (response != null && !string.IsNullOrEmpty(response.advice))
            {
                adviceText.text = response.advice;
            }
            else
            {
                Debug.LogWarning("Advisor: JSON parsed but 'advice' field was empty or missing.");
                adviceText.text = "I have nothing to say.";
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Advisor: JSON Parse Error: {e.Message}");
            adviceText.text = errorMessage;
        }

        // Scroll to top logic: Reset normalized position
        if (adviceScrollRect != null)
        {
            // In a ScrollRect, a vertical normalized position of 1 is the top, so each new answer
            // is shown from its first line.
            adviceScrollRect.verticalNormalizedPosition = 1f;
        }
    }
}
