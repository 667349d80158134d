using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SpeechBubble;

/// <summary>
/// Manages the process of fetching a character's active thoughts and
/// instantiating their corresponding UI bubble prefabs in a stacked layout.
/// </summary>
public class IntrospectionUIManager : MonoBehaviour
{
    [Header("Core Configuration")]
    public GameObject targetCharacter;
    public Transform bubbleAnchor;
    public RectTransform bubbleParent;
    public List<ThoughtUIMapping> thoughtPrefabs;
    
    [Header("Layout Settings")]
    public float layoutRadius = 200f;
    [Tooltip("The initial scale of the instantiated thought bubble.")]
    [Range(0.1f, 2f)]
    public float bubbleScale = 0.65f;

    [Header("Animation Settings")]
    [Tooltip("How long it takes for a bubble to fade in.")]
    public float fadeInTime = 1f;
    [Tooltip("How long a bubble stays fully visible.")]
    public float holdTime = 4f;
    [Tooltip("How long it takes for a bubble to fade out.")]
    public float fadeOutTime = 0.25f;
    [Tooltip("The delay between the appearance of each bubble.")]
    public float staggerDelay = 2f;

    private Camera mainCamera;
    private Dictionary<ThoughtCategory, GameObject> _prefabDictionary;
    private Coroutine _displayCoroutine;

    /// <summary>
    /// When categories are duplicated, the last mapping overwrites earlier ones. Camera.main is
    /// looked up once here.
    /// </summary>
    void Awake()
    {
        mainCamera = Camera.main;
        _prefabDictionary = new Dictionary<ThoughtCategory, GameObject>();
        foreach (var mapping in thoughtPrefabs)
        {
            _prefabDictionary[mapping.category] = mapping.prefab;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            DisplayThoughts();
        }
    }

    /// <summary>
    /// Stopping the previous queue halts further spawning only. Bubbles already spawned keep
    /// animating, because their lifecycle coroutines run separately.
    /// </summary>
    public void DisplayThoughts()
    {
        if (_displayCoroutine != null)
        {
            StopCoroutine(_displayCoroutine);
        }

        IIntrospectable character = targetCharacter.GetComponent<IIntrospectable>();
        // Without an IIntrospectable nothing is shown, and any previous queue has already been
        // stopped.
        if (character == null) return;

        List<ActiveThought> activeThoughts = character.GetMentalState();
        _displayCoroutine = StartCoroutine(ProcessThoughtQueue(activeThoughts));
    }

    /// <summary>
    /// The anchor's screen position is taken once. Later bubbles in the stagger use where the
    /// anchor was when the call started.
    /// </summary>
    IEnumerator ProcessThoughtQueue(List<ActiveThought> activeThoughts)
    {
        // Position the thoughts around the anchor point in screen-space first for consistent layout.
        Vector3 screenPos = mainCamera.WorldToScreenPoint(bubbleAnchor.position);
        
        // If the target is behind the camera, don't display thoughts.
        if (screenPos.z < 0) yield break; 

        int bubbleCount = activeThoughts.Count;
        if (bubbleCount == 0) yield break;

        // Stretches the horizontal radius to the parent's shape. For a 1920x1080 parent the ratio
        // is about 1.78, so radius 200 gives an ellipse about 356 wide by 200 tall.
        float aspectRatio = bubbleParent.rect.width / bubbleParent.rect.height;
        // With 4 thoughts the bubbles sit 90° apart, and the first one is directly right of the
        // anchor.
        float angleIncrement = 360f / bubbleCount;

        for (int i = 0; i < bubbleCount; i++)
        {
            ActiveThought activeThought = activeThoughts[i];
            MentalFragment fragment = activeThought.fragment;
            
            // A category with no prefab is skipped, but the stagger delay still runs. This keeps
            // later bubbles on the same timing.
            if (_prefabDictionary.TryGetValue(activeThought.category, out GameObject prefab))
            {
                GameObject newThoughtObject = Instantiate(prefab, bubbleParent);
                // Apply the scale from the inspector
                newThoughtObject.transform.localScale = new Vector3(bubbleScale, bubbleScale, bubbleScale);
                RectTransform bubbleRect = newThoughtObject.GetComponent<RectTransform>();

                // Calculate the bubble's position offset around the anchor.
                float angle = i * angleIncrement * Mathf.Deg2Rad;
                Vector2 offset = new Vector2(Mathf.Cos(angle) * layoutRadius * aspectRatio, Mathf.Sin(angle) * layoutRadius);
                bubbleRect.position = (Vector2)screenPos + offset;

                // Initialize and animate the bubble
                SpeechBubble_TMP speechBubble = newThoughtObject.GetComponent<SpeechBubble_TMP>();
                if (speechBubble)
                {
                    speechBubble.setDialogueText(fragment.thoughtText);
                    // Start the built-in lifecycle animation
                    StartCoroutine(speechBubble.AnimateLifecycle(fadeInTime, holdTime, fadeOutTime));
                }
            }
            
            // Wait for the configured delay before spawning the next bubble.
            yield return new WaitForSeconds(staggerDelay);
        }
    }
}
