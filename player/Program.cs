using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// The start: boots the persistent objects, loads MainMenuVR (or the scene named on the command line)
/// and steps the engine about 60 times a second in real time, running one typed command a line.
/// </summary>
public static class Program
{
    /// <summary>
    /// Each Step advances game time by this fixed amount, so Time.time moves in 1/60 s steps
    /// however long a frame really takes.
    /// </summary>
    private const float FrameTime = 1f / 60f;

    public static int Main(string[] args)
    {
        Scenes.Register();
        Scenes.Boot();
        SceneManager.LoadScene(args.Length > 0 ? args[0] : "MainMenuVR");

        var lines = new BlockingCollection<string>();
        // Reads input off the main thread so frames keep stepping while no line has arrived; as a
        // background thread it never holds the process open.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // End of input counts as a quit, so a piped script ends the run without a closing
            // command.
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        float waitUntil = 0f;
        while (!Engine.QuitRequested)
        {
            Engine.Step(FrameTime);
            // At most one command per frame, and none until game time reaches the time the last
            // "wait" asked for.
            if (Time.time >= waitUntil && lines.TryTake(out string command))
            {
                waitUntil = Run(command.Trim());
            }
            // How far game time runs ahead of wall time, in ms: at Time.time 2.0 with 1990 ms
            // elapsed, sleep 10 ms. When behind, there is no sleep and no catch-up.
            int ahead = (int)(Time.time * 1000f - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
        Engine.Reset();
        return 0;
    }

    /// <summary>Runs one command; returns the game time before which the next one waits.</summary>
    public static float Run(string command)
    {
        // At most three parts, so the third keeps its inner spaces, as "type" needs for a whole
        // sentence.
        string[] words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return Time.time;
        string verb = words[0].ToLowerInvariant();
        string name = words.Length > 1 ? words[1] : "";
        string rest = words.Length > 2 ? words[2] : "";
        switch (verb)
        {
            case "key":
                if (name.ToLowerInvariant() == "any") Engine.PressKey(KeyCode.Return);
                else if (Enum.TryParse(name, true, out KeyCode key)) Engine.PressKey(key);
                else Console.WriteLine($"> No key named '{name}'");
                break;
            case "click":
                Button button = Find<Button>(name);
                // Clicks only what a pointer could reach: an interactable button with no
                // CanvasGroup above it that stops raycasts.
                if (button != null && button.IsInteractable() && button.GetComponentsInParent<CanvasGroup>().All(g => g.blocksRaycasts)) button.onClick.Invoke();
                else Console.WriteLine($"> {name} is not a button that can be clicked now");
                break;
            case "type":
                TMP_InputField field = Find<TMP_InputField>(name);
                if (field != null) field.text = rest;
                break;
            case "select":
                TMP_Dropdown dropdown = Find<TMP_Dropdown>(name);
                if (dropdown != null && int.TryParse(rest, out int option)) dropdown.value = option;
                else if (dropdown != null) Console.WriteLine($"> '{rest}' is not an option number");
                break;
            case "slide":
                Slider slider = Find<Slider>(name);
                if (slider != null && float.TryParse(rest, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float value)) slider.value = value;
                else if (slider != null) Console.WriteLine($"> '{rest}' is not a number");
                break;
            case "action":
                PlayerInput input = UnityEngine.Object.FindFirstObjectByType<PlayerInput>();
                if (input != null) input.SendMessage("On" + name, new InputValue());
                else Console.WriteLine("> No PlayerInput in this scene");
                break;
            case "menu":
                RunContextMenu(name, rest);
                break;
            case "wait":
                // Invariant culture, so "1.5" means one and a half seconds on every machine.
                if (float.TryParse(name, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float seconds)) return Time.time + seconds;
                Console.WriteLine($"> '{name}' is not a number of seconds");
                break;
            case "show":
                Console.Write(ScreenText.Describe());
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine($"> Unknown command '{verb}'. Commands: key, click, type, select, slide, action, menu, wait, show, quit");
                break;
        }
        return Time.time;
    }

    private static T Find<T>(string name) where T : Component
    {
        // GameObject.Find sees only active objects, so anything hidden, or under a hidden parent,
        // reports as missing.
        GameObject go = GameObject.Find(name);
        T component = go != null ? go.GetComponent<T>() : null;
        if (component == null) Console.WriteLine($"> No active {typeof(T).Name} named '{name}'");
        return component;
    }

    private static void RunContextMenu(string objectName, string item)
    {
        GameObject go = GameObject.Find(objectName);
        foreach (Component component in go != null ? go.GetComponents<Component>() : new Component[0])
        {
            // Non-public methods count too. The first component with a matching menu item wins,
            // and its method is called with no arguments.
            MethodInfo method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.GetCustomAttribute<ContextMenu>()?.menuItem == item);
            if (method != null) { method.Invoke(component, null); return; }
        }
        Console.WriteLine($"> No context menu '{item}' on '{objectName}'");
    }
}
