using UnityEngine;

/// <summary>
/// Applies a themed cursor at startup and can restore the system cursor.
/// </summary>
public class CursorManager : MonoBehaviour
{
    [Header("Custom Cursor Settings")]
    [Tooltip("The texture for your custom cursor (e.g., the dagger). Make sure its Texture Type is set to 'Cursor' in the import settings.")]
    public Texture2D cursorTexture;
    [Tooltip("The 'click point' of the cursor, measured in pixels from the top-left corner of the image. For a dagger, this should be the tip of the blade.")]
    public Vector2 hotspot = Vector2.zero;
    public CursorMode cursorMode = CursorMode.Auto;

    private void Start()
    {
        // Set the cursor as soon as the game starts
        SetCustomCursor();
    }

    /// <summary>
    /// Swaps the OS cursor to the configured custom texture, providing thematic feedback during interaction.
    /// </summary>
    public void SetCustomCursor()
    {
        if (cursorTexture != null)
        {
            // The hotspot is in texture pixels from the top-left. CursorMode.Auto uses a hardware
            // cursor where the platform supports one.
            Cursor.SetCursor(cursorTexture, hotspot, cursorMode);
        }
        else
        {
            Debug.LogWarning("Cursor Texture not assigned in CursorManager.");
        }
    }
    
    /// <summary>
    /// Restores the default OS cursor when returning to a neutral UI state or exiting an interaction.
    /// </summary>
    public void ResetCursor()
    {
        // Resets the cursor to the operating system's default
        Cursor.SetCursor(null, Vector2.zero, cursorMode);
    }
}
