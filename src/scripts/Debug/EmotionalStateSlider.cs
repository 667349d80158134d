using UnityEngine;
using UnityEngine.UI;

public class EmotionalStateSlider : MonoBehaviour
{
    public Slider emotionalStateSlider;
    public float emotionalStateValue = 0.7f;

    private void Start()
    {
        if (emotionalStateSlider == null)
        {
            emotionalStateSlider = GetComponent<Slider>();
        }
        
        // The initial value is not clamped here. Only SetEmotionalState clamps.
        emotionalStateSlider.value = emotionalStateValue;
    }

    /// <summary>
    /// Updates the internal and visual emotional state value, displaying the current calm/agitated mood to the player.
    /// </summary>
    public void SetEmotionalState(float value)
    {
        // Values outside 0..1 are pinned. For example, 1.3 becomes 1 and -0.2 becomes 0.
        emotionalStateValue = Mathf.Clamp(value, 0f, 1f);
        
        // Update the slider UI
        emotionalStateSlider.value = emotionalStateValue;
    }
}
