using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SettingsPanelController : MonoBehaviour
{
    [Header("Slider References")]
    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Slider sfxVolumeSlider;

    /// <summary>
    /// Reads the mixer on every open so the sliders show the current levels.
    /// </summary>
    void OnEnable()
    {
        // This runs every time the panel turns on.
        // We want to make sure it syncs with the current mixer volumes.
        UpdateSlidersToCurrentValues();
    }

    private void UpdateSlidersToCurrentValues()
    {
        if (AudioManager.instance == null) 
        {
            Debug.LogError("SettingsPanel: AudioManager not found! Sliders will not work.");
            return;
        }

        Debug.Log("SettingsPanel: Initializing Sliders...");

        // 1. UPDATE VISUAL SLIDER POSITION
        // We get the value from the Manager (which reads the mixer's current values)
        // and force the slider to that position.
        if (masterVolumeSlider != null)
            masterVolumeSlider.value = AudioManager.instance.GetMasterVolume();
            
        // On a repeat open, the previous listeners are still attached here, so setting the value
        // writes the read-back level back to the mixer.
        if (musicVolumeSlider != null)
            musicVolumeSlider.value = AudioManager.instance.GetMusicVolume();
            
        if (sfxVolumeSlider != null)
            sfxVolumeSlider.value = AudioManager.instance.GetSfxVolume();
        
        // 2. RE-LINK EVENTS
        ResetSlider(masterVolumeSlider, AudioManager.instance.SetMasterVolume);
        ResetSlider(musicVolumeSlider, AudioManager.instance.SetMusicVolume);
        ResetSlider(sfxVolumeSlider, AudioManager.instance.SetSfxVolume);

        Debug.Log("SettingsPanel: Sliders Linked Successfully.");
    }

    /// <summary>
    /// RemoveAllListeners clears only runtime listeners, not Inspector ones. Clearing first stops a
    /// duplicate listener being added on each enable.
    /// </summary>
    private void ResetSlider(Slider slider, UnityAction<float> action)
    {
        if (slider == null) return;
        // Clear old runtime listeners
        slider.onValueChanged.RemoveAllListeners();
        
        // Point the slider at the AudioManager
        slider.onValueChanged.AddListener(action);
    }
}
