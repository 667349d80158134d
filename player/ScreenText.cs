/*
 * Builds a text snapshot of the active scene's UI: scene name, visible non-empty TextMeshPro
 * labels, slider values, dropdowns, panels and interactable buttons. Each section searches all
 * loaded objects of one type, in no set order, and keeps only those passing Visible.
 */
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>What a person sees on the screen, for the `show` command.</summary>
public static class ScreenText
{
    public static string Describe()
    {
        var text = new StringBuilder();
        text.AppendLine($"Scene: {SceneManager.GetActiveScene().name}");
        foreach (TMP_Text label in Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
        {
            // Lines after the first are indented, so text "Hp\n12" on label Stats prints "  Stats:
            // Hp" then "    12".
            if (Visible(label) && !string.IsNullOrEmpty(label.text)) text.AppendLine($"  {label.name}: {label.text.Replace("\n", "\n    ")}");
        }
        foreach (Slider slider in Object.FindObjectsByType<Slider>(FindObjectsSortMode.None))
        {
            if (Visible(slider)) text.AppendLine($"  {slider.name} = {slider.value:F2}");
        }
        foreach (TMP_Dropdown dropdown in Object.FindObjectsByType<TMP_Dropdown>(FindObjectsSortMode.None))
        {
            // The selected option is bracketed: options Low and High with value 1 print "0 Low, [1
            // High]".
            if (Visible(dropdown)) text.AppendLine($"  {dropdown.name}: " + string.Join(", ", dropdown.options.Select((o, i) => i == dropdown.value ? $"[{i} {o.text}]" : $"{i} {o.text}")));
        }
        var panels = Object.FindObjectsByType<CanvasGroup>(FindObjectsSortMode.None).Where(Visible).Select(g => g.name)
            .Concat(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.name.EndsWith("Panel") || t.name.EndsWith("Window")).Where(Visible).Select(t => t.name));
        text.AppendLine("  Panels: " + string.Join(", ", panels.Distinct()));
        text.AppendLine("  Buttons: " + string.Join(", ", Object.FindObjectsByType<Button>(FindObjectsSortMode.None).Where(b => Visible(b) && b.IsInteractable()).Select(b => b.name)));
        return text.ToString();
    }

    /// <summary>
    /// An object with no CanvasGroup on it or above it counts as visible, since All is true on an
    /// empty list; any group with alpha at or below 0.01 hides it.
    /// </summary>
    private static bool Visible(Component component) =>
        component.gameObject.activeInHierarchy && component.GetComponentsInParent<CanvasGroup>().All(g => g.alpha > 0.01f);
}
