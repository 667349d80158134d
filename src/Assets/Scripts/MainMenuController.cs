/*
 * Drives the main menu. Button handlers show or hide the instructions, settings and level-select
 * panels, or load a scene. Each handler first plays a UI click through the shared AudioManager
 * when an instance exists. All three panels start hidden in Start. Every scene load goes through
 * LoadScene, so the music transition is requested before the scene switch.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    /// <summary>
    /// The scene that OnStartClicked loads directly when no level-select panel is assigned.
    /// </summary>
    public string gameSceneName = "GameScene";

    public GameObject instructionsPanel;
    public GameObject settingsPanel;
    public GameObject levelSelectPanel;

    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Slider sfxVolumeSlider;

    void Start()
    {
        if (instructionsPanel != null) instructionsPanel.SetActive(false);
        if (settingsPanel != null) settingsPanel.SetActive(false);
        if (levelSelectPanel != null) levelSelectPanel.SetActive(false);

        // Ensure cursor is visible and unlocked
        Cursor.visible = true;
        // Shows and frees the cursor so the menu buttons can be clicked with a mouse.
        Cursor.lockState = CursorLockMode.None;
    }

    public void OnStartClicked()
    {
        PlayClickSound();
        
        // If we have a level select panel, show it instead of starting immediately
        if (levelSelectPanel != null)
        {
            // With a level-select panel assigned, Start only opens that panel, and the scene is
            // then chosen by OnMacbethClicked or OnCapuletClicked.
            levelSelectPanel.SetActive(true);
        }
        else
        {
            LoadScene(gameSceneName);
        }
    }

    public void OnMacbethClicked()
    {
        PlayClickSound();
        LoadScene("MacbethVR");
    }

    public void OnCapuletClicked()
    {
        PlayClickSound();
        LoadScene("CapuletVR");
    }

    public void OnInstructionsClicked()
    {
        PlayClickSound();
        if (instructionsPanel != null) instructionsPanel.SetActive(true);
    }

    public void OnSettingsClicked()
    {
        PlayClickSound();
        if (settingsPanel != null) settingsPanel.SetActive(true);
    }

    public void OnQuitClicked()
    {
        PlayClickSound();
        Debug.Log("Quitting game...");
        Application.Quit();
    }

    public void OnInstructionsBackClicked()
    {
        PlayClickSound();
        if (instructionsPanel != null) instructionsPanel.SetActive(false);
    }

    public void OnSettingsBackClicked()
    {
        PlayClickSound();
        if (settingsPanel != null) settingsPanel.SetActive(false);
    }

    public void OnLevelSelectBackClicked()
    {
        PlayClickSound();
        if (levelSelectPanel != null) levelSelectPanel.SetActive(false);
    }

    private void LoadScene(string sceneName)
    {
        if (AudioManager.instance != null)
        {
            // The music change is requested before the load call. With no AudioManager instance,
            // the scene still loads without it.
            AudioManager.instance.TransitionToMusic(AudioManager.instance.gameMusic);
        }
        SceneManager.LoadScene(sceneName);
    }

    private void PlayClickSound()
    {
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlayUIClick();
        }
    }
}
