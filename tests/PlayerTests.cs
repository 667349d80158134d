/*
 * Plays CapuletVR and checks the player-side helpers: the stats readout, the player's height
 * clamp, the transcribe action, the sizing of the dialogue background, and the design tools'
 * reports. Reports are matched by substring on rich-text log lines, so markup such as </b> and
 * </color> is part of what is asserted.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Jobs 17, 19 and 20: the VR player, the text background and the design testing tools.</summary>
public class PlayerTests : GameTest
{
    [Fact]
    public void StatsHeightAndTranscribeActionStopsThePulsers()
    {
        Start("CapuletVR");
        float distance = Vector3.Distance(GameObject.Find("PlayerHead").transform.position, GameObject.Find("Head").transform.position);
        Assert.Equal($"Distance: {distance:0.00}\nGaze align: 1.00", Find<TMP_Text>("StatsText").text);
        Transform player = GameObject.Find("XRPlayer").transform;
        // Lifting the player 0.4 off the floor is undone within one 1/60 s step, so local y is
        // held at 0.
        player.localPosition = new Vector3(0f, 0.4f, 2.5f);
        Engine.Step(1f / 60f);
        Assert.Equal(0f, player.localPosition.y);

        // Starting transcription hides both transcribe prompts while recording runs.
        Do("action Transcribe");
        Assert.True(Object.FindFirstObjectByType<Transcriber>().IsRecording);
        Assert.Null(GameObject.Find("TranscribeInstruction"));
        Assert.Null(GameObject.Find("TranscribeLine"));
    }

    [Fact]
    public void BackgroundHeightFollowsTheTextsLines()
    {
        Start("CapuletVR");
        var panel = (RectTransform)GameObject.Find("DialogueResponse").transform;
        var text = Find<TMP_Text>("DialogueText");
        text.text = "Well, well.";
        Engine.Step(1f / 60f);
        float oneLine = panel.sizeDelta.y;
        text.text = string.Join(" ", new string('x', 40), new string('y', 40), new string('z', 40));
        Engine.Step(1f / 60f);
        // One line of text gives a panel height of 80 plus one font size. The three 40-character
        // words wrap to three lines, which adds two line heights of 1.2 × font size each. At size
        // 36 that is 116, then 202.4.
        Assert.Equal(80f + text.fontSize, oneLine, 2);
        Assert.Equal(oneLine + 2 * text.fontSize * 1.2f, panel.sizeDelta.y, 2);
        Assert.Equal(panel.sizeDelta, text.rectTransform.sizeDelta);
    }

    [Fact]
    public void HypothesisAndFullSuiteReportFromRealTurns()
    {
        Start("CapuletVR");
        Do("menu DesignTools Run Active Hypothesis (A/B Test)", "wait 1");
        string report = log.Find(l => l.Contains("HYPOTHESIS COMPARISON REPORT"));
        Assert.Contains("Control Group (Provoker):</b>\n  Success Rate (Calm): 0.0%", report);
        Assert.Contains("Experimental Group (Listener):</b>\n  Success Rate (Calm): 100.0% | Avg Turns: 5.0", report);
        Assert.Contains("CONFIRMED.", report);

        // After the first suite the character keeps its Impulsive and Authoritarian traits, and a
        // second run must log a report identical to the first.
        Do("menu DesignTools Run Full Suite", "wait 10");
        string health = log.Find(l => l.Contains("VIVLITE HEALTH & DESIGN REPORT"));
        Assert.Contains("CONFIRMED</color> | <b>ListenBeatsProvoke</b>", health);
        Assert.Contains("antagonize", health);
        Assert.Contains(log, l => l.Contains("=== SUITE COMPLETE ==="));
        Assert.Equal(new[] { "Impulsive", "Authoritarian" }, Object.FindFirstObjectByType<VivLiteCharacterState>().definingTraits.Select(t => t.traitName));
        Do("menu DesignTools Run Full Suite", "wait 10");
        Assert.Equal(health, log.FindLast(l => l.Contains("VIVLITE HEALTH & DESIGN REPORT")));

        // An empty profile replaces the experimental group, and both tools must still finish and
        // log their reports.
        Resources.Load<HypothesisTest>("Testing/ListenBeatsProvoke").experimentalProfile = ScriptableObject.CreateInstance<PlayerProfile>(); // loops, with no interactions yet
        log.Clear();
        Do("menu DesignTools Run Active Hypothesis (A/B Test)", "menu DesignTools Run Full Suite", "wait 10");
        Assert.Contains(log, l => l.Contains("HYPOTHESIS COMPARISON REPORT"));
        Assert.Contains(log, l => l.Contains("=== SUITE COMPLETE ==="));
    }
}
