/*
 * Lists the names of the configured SceneData entries in a dropdown. Loading copies the chosen
 * entry's violence and dramatic strategy sets into both DecisionMaker and DialogueManager, so the
 * two use the same strategies.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SceneLoader : MonoBehaviour
{
    public TMP_Dropdown sceneDropdown;
    public Button loadButton;
    /// <summary>
    /// Entries are matched by name when loading. If two entries share a name, only the first one
    /// can ever be loaded.
    /// </summary>
    public List<SceneData> sceneStrategies = new List<SceneData>();
    public DemoManager demoManager;
    public DecisionMaker decisionMaker;
    public DialogueManager dialogueManager;

    private void Start()
    {
        loadButton.onClick.AddListener(LoadSceneStrategies);
        
        sceneDropdown.ClearOptions();
        List<string> sceneNames = new List<string>();
        foreach (SceneData scene in sceneStrategies)
        {
            sceneNames.Add(scene.sceneName);
        }
        // Option order follows list order, but loading looks the entry up by its displayed name,
        // not by index.
        sceneDropdown.AddOptions(sceneNames);
        
        if (demoManager == null)
        {
            demoManager = FindFirstObjectByType<DemoManager>();
        }
        
        if (decisionMaker == null)
        {
            decisionMaker = FindFirstObjectByType<DecisionMaker>();
        }
        
        if (dialogueManager == null)
        {
            dialogueManager = FindFirstObjectByType<DialogueManager>();
        }
    }

    private void LoadSceneStrategies()
    {
        string selectedScene = sceneDropdown.options[sceneDropdown.value].text;
        
        foreach (SceneData scene in sceneStrategies)
        {
            if (scene.sceneName == selectedScene)
            {
                // Update DecisionMaker's strategies
                decisionMaker.violencePreventionStrategies = scene.violenceStrategies;
                decisionMaker.dramaticStrategies = scene.dramaticStrategies;
                
                // Update DialogueManager's strategies
                dialogueManager.violencePreventionStrategies = scene.violenceStrategies;
                dialogueManager.dramaticStrategies = scene.dramaticStrategies;
                
                // Stops at the first name that matches.
                return;
            }
        }
        
        // Reached only when no entry has the selected name, for example when the list is empty.
        Debug.LogError("Scene strategies not found for: " + selectedScene);
    }
}
