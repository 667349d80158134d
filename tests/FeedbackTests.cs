/*
 * Covers the feedback panel, the reports it writes beside the game's data folder, the boot-scene
 * service initializer and the session log file. The report tests find new report folders by
 * comparing the folder list before and after a submission, then delete what they created. The log
 * tests read the FileLogger's current path and compare it or its file contents with messages the
 * game has logged.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Jobs 11 and 12: feedback reports with the session log attached, and the session log file.</summary>
public class FeedbackTests : GameTest
{
    /// <summary>
    /// Reports go in "UserReports" under the parent directory of Application.dataPath; with no
    /// folder yet, Reports() gives an empty array, so the before/after comparison still works.
    /// </summary>
    private static readonly string reports = Path.Combine(Path.GetDirectoryName(Application.dataPath), "UserReports");
    private static string[] Reports() => Directory.Exists(reports) ? Directory.GetDirectories(reports) : new string[0];

    [Fact]
    public void SubmittedReportHoldsTheSessionLog()
    {
        Start("CapuletVR");
        string[] before = Reports();
        Do("click ReportButton", "wait 0.5");
        Assert.Equal(1f, Find<CanvasGroup>("FeedbackPanel").alpha);
        Assert.StartsWith("Context:\nInteraction Snapshot at", Find<TMP_Text>("FeedbackContext").text);
        Assert.Contains("Emotion: 0.50, Stance: Neutral", Find<TMP_Text>("FeedbackContext").text);

        var logger = UnityEngine.Object.FindFirstObjectByType<FileLogger>();
        string session = logger.GetCurrentLogFilePath();
        System.Threading.Thread.Sleep(1100); // a log file opened now would have a new timestamp
        Do("type FeedbackInput He would not listen to reason.", "click SubmitButton");
        // Single() requires the submission to have created exactly one new report folder.
        string report = Reports().Except(before).Single();
        string json = File.ReadAllText(Path.Combine(report, "report.json"));
        Assert.Contains("\"description\": \"He would not listen to reason.\"", json);
        Assert.Contains("\"Interaction Context\"", json);
        // Exactly one log copy matching MacbethLog_*.txt must sit in the report folder.
        string attached = File.ReadAllText(Directory.GetFiles(report, "MacbethLog_*.txt").Single());
        Assert.Contains("GameManager: Switching to Gameplay Mode.", attached);
        Assert.Contains("Opening feedback panel.", attached);
        Assert.Equal("", Find<TMP_InputField>("FeedbackInput").text);
        // Deleting the report keeps later runs from counting it.
        Directory.Delete(report, true);

        Debug.Log("After the report.");
        // Because of the sleep above, a log file reopened by the submission would have a different
        // path and fail here.
        Assert.Equal(session, logger.GetCurrentLogFilePath());
        Assert.Contains("After the report.", logger.GetLastNLogLines(1));
    }

    [Fact]
    public void ServicesInitializeWithTwoInitializersInTheBootScene()
    {
        Engine.Build(() =>
        {
            new GameObject("UGSInitializer").AddComponent<UGSInitializer>();
            new GameObject("UGSInitializer").AddComponent<UGSInitializer>();
        });
        Engine.Step(1f / 60f);
        Assert.True(UGSInitializer.ServicesInitialized);
        // Two initializers in the boot scene still end with services initialized and only one
        // initializer left after a frame.
        Assert.Single(UnityEngine.Object.FindObjectsByType<UGSInitializer>(FindObjectsSortMode.None));
    }

    [Fact]
    public void EmptyDescriptionIsRefusedAndCancelResumesRecording()
    {
        Start("CapuletVR");
        var transcriber = UnityEngine.Object.FindFirstObjectByType<Transcriber>();
        Do("key R");
        Assert.True(transcriber.IsRecording);
        string[] before = Reports();

        Do("click ReportButton");
        // Opening the report panel stops recording, and pressing R while the panel is open does
        // not start it again.
        Assert.False(transcriber.IsRecording);
        Do("click SubmitButton", "wait 0.5");
        Assert.Contains(log, l => l == "User feedback description is empty. Nothing to submit.");
        // An empty description writes no report, and the panel stays fully visible.
        Assert.Equal(before, Reports());
        Assert.Equal(1f, Find<CanvasGroup>("FeedbackPanel").alpha);
        Do("key R");
        Assert.False(transcriber.IsRecording);

        Do("click CancelButton", "wait 0.5");
        // Cancelling hides the panel and resumes the recording it interrupted.
        Assert.True(transcriber.IsRecording);
        Assert.Equal(0f, Find<CanvasGroup>("FeedbackPanel").alpha);
    }

    [Fact]
    public void EveryMessageOfTheSessionLandsInTheLogFile()
    {
        Start("MainMenuVR");
        Do("click StartButton", "click CapuletButton");
        string path = UnityEngine.Object.FindFirstObjectByType<FileLogger>().GetCurrentLogFilePath();
        // The file sits in a GameLogs folder, and its name holds only digits, underscores and
        // hyphens after the prefix.
        Assert.Matches(@"GameLogs[/\\]MacbethExperienceLog_[0-9_-]+\.txt$", path);
        // The reset destroys the logger, which writes the session-end line, before the file is
        // read.
        Engine.Reset();
        string text = File.ReadAllText(path);
        Assert.Contains("[Log] Initial Master Volume set to: 0.75", text);
        Assert.Contains("[Log] GameManager: Switching to Gameplay Mode.", text);
        Assert.Contains("--- Log Session Ended (OnDestroy)", text);
    }
}
