using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;

public class XRPlayer : MonoBehaviour
{
    [System.Serializable]
    public class SpaceMeasures
    {
        public float distanceToMacbeth = 0f;
        public float gazeAlignment = 0f;

        // Raw vectors for debugging and future use
        public Vector3 macbethHeadToPlayerHead = Vector3.zero;
        public Vector3 macbethForwardDirection = Vector3.zero;
        public Vector3 playerGazeDirection = Vector3.zero;

        /// <summary>
        /// Only Macbeth is null-checked. Head and MacbethHead must be assigned whenever Macbeth is.
        /// </summary>
        public void Update(XRPlayer player)
        {
            if (player.Macbeth == null) return;

            Transform macbethHead = player.MacbethHead;

            // Vector pointint from Macbeth's head to player's head, indicates player's relative position
            macbethHeadToPlayerHead = player.Head.position - macbethHead.position;
            // Distance is in world units. If both heads share a position, the normalized vector is
            // zero and gazeAlignment becomes 0.
            distanceToMacbeth = macbethHeadToPlayerHead.magnitude;

            macbethForwardDirection = macbethHead.forward; // Macbeth's gaze direction
            playerGazeDirection     = player.Head.forward; // Player's gaze direction

            // Negated dot product: 1 if the player looks straight at Macbeth, -1 if looking directly away
            gazeAlignment = -Vector3.Dot(macbethHeadToPlayerHead.normalized, playerGazeDirection);

            // Update a world-space TMP_Text with a small stats panel if assigned
            if (player.statsText != null)
            {
                // Two decimals, for example "Distance: 1.50".
                player.statsText.text = $"Distance: {distanceToMacbeth:0.00}\n" +
                                        $"Gaze align: {gazeAlignment:0.00}";
            }
        }
    }

    public PlayerInput playerInput;

    // The script that will be called when a transcribe buttom is pressed
    [SerializeField]
    private Transcriber transcriber;

    public Transform Head;
    public Transform LeftHand;
    public Transform RightHand;

    public Transform Macbeth;
    public Transform MacbethHead;

    // Optional UI text to display measures each frame
    public TMP_Text statsText;

    public SpaceMeasures spaceMeasures = new SpaceMeasures();

    public bool FixHeight = false;
    public float FixedHeight = 0f;

    /// <summary>
    /// Ensures the pulsers are notified only on the first transcribe press.
    /// </summary>
    bool pulsersStopped = false;

    // Run after all Update calls, so the latest transforms are measured
    private void LateUpdate()
    {
        // Fix the height of the player
        if (FixHeight)
        {
            // Uses local position, so the fixed height is relative to the parent. Setting it in
            // LateUpdate overrides any movement made in Update this frame.
            Vector3 localPos = transform.localPosition;
            if (localPos.y != FixedHeight)
            {
                localPos.y = FixedHeight;
                transform.localPosition = localPos;
            }
        }
        // Update measured spaces between player and Macbeth
        spaceMeasures.Update(this);
    }

    /// <summary>
    /// Every call toggles recording. Stopping the pulsers happens only once.
    /// </summary>
    public void OnTranscribe(InputValue value)
    {
        if (transcriber != null) transcriber.ToggleRecording();

        if (!pulsersStopped)
        {
            // Tell all ButtonPulsers to stop pulsating
            ButtonPulser[] pulsers = GetComponentsInChildren<ButtonPulser>();
            // GetComponentsInChildren skips inactive objects by default. Pulsers activated after
            // the first press are never told to stop.
            foreach (ButtonPulser pulser in pulsers)
            {
                pulser.OnTranscribeButtonPressed();
            }
            pulsersStopped = true;
        }
    }
}
