/*
 * Fills two dropdowns with DecisionMaker's strategy names when the component starts. Sending
 * builds an LLMOutput from the two selected labels and passes it to DemoManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StrategySelectorUI : MonoBehaviour
{
    public TMP_Dropdown violenceDropdown;
    public TMP_Dropdown dramaticDropdown;
    public Button sendButton;

    public DemoManager demoManager;
    public DecisionMaker decisionMaker;

    private void Start()
    {
        sendButton.onClick.AddListener(SendStrategies);
        
        if (demoManager == null)
        {
            demoManager = FindFirstObjectByType<DemoManager>();
        }
        
        if (decisionMaker == null)
        {
            decisionMaker = FindFirstObjectByType<DecisionMaker>();
        }
        
        violenceDropdown.ClearOptions();
        // The options are copied once here. If SceneLoader later replaces DecisionMaker's strategy
        // sets, these dropdowns keep the old names.
        violenceDropdown.AddOptions(decisionMaker.violencePreventionStrategies.strategyNames);
        
        dramaticDropdown.ClearOptions();
        dramaticDropdown.AddOptions(decisionMaker.dramaticStrategies.strategyNames);
    }

    private void SendStrategies()
    {
        // Only the two strategy labels are set. Every other field keeps its default, unlike
        // MockInteraction.ToLLMOutput, which sets hasRichData.
        LLMOutput output = new LLMOutput();
        output.violence_prevention_strategy = violenceDropdown.options[violenceDropdown.value].text;
        output.dramatic_strategy = dramaticDropdown.options[dramaticDropdown.value].text;
        demoManager.ProcessLLMOutput(output);
    }
}
