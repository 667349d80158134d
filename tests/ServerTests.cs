/*
 * Runs spoken turns against a local HTTP server on port 8765 that answers with canned JSON
 * replies, while MICROPHONE_WAV points at a generated tone. Each test instance gets its own
 * temporary folder for the tone and the reply file. Dispose stops any server, clears the variable
 * and deletes the folder. Speak holds the record key for 1.5 seconds, and RunUntil steps the
 * engine until the UI or the log shows the expected result.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Jobs 4, 7, 9 and 10: spoken turns, topical replies, telemetry and advice through the backend stand-in.</summary>
public class ServerTests : GameTest
{
    private readonly string folder = Directory.CreateTempSubdirectory("staythyblade").FullName;
    private WebApplication server;

    private static string Text(string name) => Find<TMP_Text>(name)?.text;

    public ServerTests()
    {
        Environment.SetEnvironmentVariable("MICROPHONE_WAV", WriteWav(Path.Combine(folder, "speech.wav")));
    }

    private void Serve(string passCode, params string[] replies)
    {
        string file = Path.Combine(folder, "replies.jsonl");
        // Replies are written one per line and served in order: the first spoken turn gets the
        // first line and the second turn gets the second.
        File.WriteAllLines(file, replies);
        server = Server.Start(8765, passCode, file);
    }

    /// <summary>One second of a 220 Hz tone, 16-bit PCM at 16 kHz.</summary>
    private static string WriteWav(string path)
    {
        using (var writer = new BinaryWriter(File.Create(path)))
        {
            // The RIFF size is the 36 header bytes that follow it plus 32000 data bytes, which is
            // 16000 samples of 2 bytes each.
            writer.Write("RIFF".ToCharArray()); writer.Write(36 + 32000); writer.Write("WAVEfmt ".ToCharArray());
            // Format chunk: size 16, PCM, mono, 16000 Hz, and a byte rate of 32000, which is 16000
            // × 1 channel × 2 bytes.
            writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(16000); writer.Write(32000);
            writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(32000);
            for (int i = 0; i < 16000; i++) writer.Write((short)(Math.Sin(i * 2 * Math.PI * 220 / 16000) * 8000));
        }
        return path;
    }

    private static void Speak() => Do("key R", "wait 1.5", "key R");

    [Fact]
    public void SpokenTurnIsTranscribedJudgedAnsweredAndLoggedThenAdvised()
    {
        Serve("stay-thy-blade",
            "{\"user_statement\": \"Think of your honour, my lord.\", \"violence_prevention_strategy\": \"active_listening\", \"dramatic_strategy\": \"appeal_to_honor\", \"tone\": \"Cooperative\", \"confidence_score\": 0.7}",
            "{\"user_statement\": \"Tell me of the witches.\", \"question_flag\": \"witches\", \"question_match_score\": 0.9}");
        Start("MacbethVR");
        Do("key any");
        Speak();
        // Right after recording, while the upload is still in flight, the character plays its
        // thinking clip.
        Assert.Equal("Thinking", GameObject.Find("Macbeth").GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
        RunUntil(() => Text("TranscriptionText") == "Think of your honour, my lord.");
        RunUntil(() => Text("DialogueText") != "");
        // The first reply judges appeal_to_honor a success, so the first line of that set is
        // spoken.
        Assert.Equal(Resources.Load<Strategies>("Strategies/MacbethDramatic").GetDialogues("appeal_to_honor_success")[0], Text("DialogueText"));
        RunUntil(() => log.Contains("Telemetry sent successfully."));
        Assert.Contains(log, l => l.StartsWith("Transcriber: Starting audio upload"));

        Do("wait 3");
        Speak();
        RunUntil(() => Text("DialogueText").StartsWith("The weird sisters"));

        // Advice is asked for only after telemetry for both turns has been sent. That way the
        // summary covers two turns, with the topical turn listed as Topical_Override.
        RunUntil(() => log.Count(l => l == "Telemetry sent successfully.") == 2);
        Do("click AskButton");
        Assert.Equal("Listening to the shadows...", Text("AdviceText"));
        RunUntil(() => Text("AdviceText").StartsWith("Over 2 turn(s)"));
        Assert.Contains("What reached him: active_listening, appeal_to_honor, Topical_Override.", Text("AdviceText"));
        Do("click CloseAdviceButton");
        Assert.Null(GameObject.Find("AdviceWindow"));
    }

    [Fact]
    public void RefusedPassCodeShowsTheErrorAndTheCharacterStopsThinking()
    {
        // The server is given a pass code the game does not send, so the upload is refused with
        // 401.
        Serve("another-code", "{\"user_statement\": \"Hello.\"}");
        Start("CapuletVR");
        Speak();
        RunUntil(() => Text("TranscriptionText").StartsWith("Error connecting to server:"));
        Assert.Equal("Error connecting to server: HTTP/1.1 401 Unauthorized", Text("TranscriptionText"));
        // One more frame lets the animator switch to the not-understood clip, and a second later
        // the thinking indicator has faded out.
        Engine.Step(1f / 60f);
        Assert.Equal("NotUnderstand", GameObject.Find("Capulet").GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
        Do("wait 1");
        Assert.Equal(0f, Find<CanvasGroup>("ThinkingIndicator").alpha);
    }

    [Fact]
    public void ASilentRecordingLeavesNothingToSend()
    {
        AudioClip muted = AudioClip.Create("Microphone", 16000, 1, 16000, false);
        Assert.Null(Transcriber.TrimClip(muted));
        // One non-zero sample at index 99 keeps samples 0 to 99, so trimming cuts only the silence
        // after the last sound.
        muted.SetData(new[] { 0.2f }, 99);
        Assert.Equal(100, Transcriber.TrimClip(muted).samples);
    }

    [Fact]
    public void TheLocalEndpointToggleChoosesWhereSpeechIsTranscribed()
    {
        Serve("stay-thy-blade", "{\"user_statement\": \"Hello.\"}");
        // The configured endpoint points at an unreachable port. The first turn still succeeds
        // because the local endpoint is used, and the second fails once the toggle is off.
        Resources.Load<SecretsConfig>("Secrets/Secrets").transcribeEndpoint = "http://127.0.0.1:1/transcribe";
        Start("CapuletVR");
        Speak();
        RunUntil(() => Text("TranscriptionText") == "Hello.");
        UnityEngine.Object.FindFirstObjectByType<Transcriber>().useLocalEndpoint = false;
        Do("wait 3");
        Speak();
        RunUntil(() => Text("TranscriptionText").StartsWith("Error connecting to server: Cannot connect"));
    }

    [Fact]
    public void AdviceOnAnUnreachableServerSaysSo()
    {
        Start("CapuletVR");
        Do("click AskButton");
        // No server is started here, so the request fails and the button is enabled again.
        RunUntil(() => Text("AdviceText") == "The spirits are silent.");
        Assert.True(Find<UnityEngine.UI.Button>("AskButton").interactable);
    }

    public override void Dispose()
    {
        server?.StopAsync().Wait();
        Environment.SetEnvironmentVariable("MICROPHONE_WAV", null);
        Directory.Delete(folder, true);
        base.Dispose();
    }
}
