/*
 * Plays turns through the demo dropdowns, or by passing reply JSON straight to
 * DemoManager.HandleReply, then checks the spoken line, the emotional state and the ending
 * screens. Send picks a violence option and a dramatic option by index and waits 3 seconds, long
 * enough for both the reaction and the reply. Emotion starts at 0.5 and moves with each judged
 * turn until an ending is reached.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 5 to 8, 15 and 16: turns played from the demo-mode picker and from replies, the answer, the endings.</summary>
public class TurnTests : GameTest
{
    private static string Reply => Find<TMP_Text>("DialogueText")?.text;
    private static VivLiteCharacterState Character => Object.FindFirstObjectByType<VivLiteCharacterState>();
    private static Strategies Lines(string set) => Resources.Load<Strategies>("Strategies/" + set);

    private static void Send(int violence, int dramatic) => Do($"select ViolenceDropdown {violence}", $"select DramaticDropdown {dramatic}", "click SendButton", "wait 3");

    [Fact]
    public void PickedPairIsJudgedAnsweredAfterTheReactionAndCyclesItsLines()
    {
        Start("CapuletVR");
        // The dropdowns list each set's strategyNames in order, so an option index lines up with a
        // strategy name.
        Assert.Equal(Lines("CapuletViolence").strategyNames, Find<TMP_Dropdown>("ViolenceDropdown").options.Select(o => o.text));
        Assert.Equal(Lines("CapuletDramatic").strategyNames, Find<TMP_Dropdown>("DramaticDropdown").options.Select(o => o.text));

        // Two seconds in, emotion has moved from 0.5 to 0.4 and the slider agrees, but the reply
        // is still empty. The reply appears by the third second.
        Do("select ViolenceDropdown 0", "select DramaticDropdown 3", "click SendButton", "wait 2");
        Assert.Equal("", Reply);
        Assert.Equal(0.4f, Character.currentEmotionalState, 3);
        Assert.Equal(0.4f, Find<Slider>("EmotionSlider").value, 3);
        Do("wait 1");
        var lines = Lines("CapuletDramatic").GetDialogues("appeal_to_honor_success");
        Assert.Equal(lines[0], Reply);
        // Repeating the same pair steps through the lines: the second line, then back to the
        // first.
        Send(0, 3);
        Assert.Equal(lines[1], Reply);
        Send(0, 3);
        Assert.Equal(lines[0], Reply);
    }

    [Fact]
    public void HostileAndUndetectedReplies()
    {
        Start("CapuletVR");
        Send(3, 0);
        Assert.Equal(Lines("CapuletViolence").GetDialogues("antagonize")[0], Reply);

        // A reply that names no known strategy is answered from none_detected.
        Object.FindFirstObjectByType<DemoManager>().HandleReply("{\"violence_prevention_strategy\": \"none\", \"user_statement\": \"hm\"}");
        Do("wait 3");
        Assert.Equal(Lines("CapuletViolence").GetDialogues("none_detected")[0], Reply);
    }

    [Fact]
    public void TopicalQuestionsAnswerByAskCountAndEmotion()
    {
        Start("CapuletVR");
        var demo = Object.FindFirstObjectByType<DemoManager>();
        var topics = Resources.Load<TopicalDialogueConfig>("Topics/CapuletTopics");
        // With a match score of 0.8 the topic counts as asked. The same ask is repeated to step
        // through the first, second and annoyed answers.
        const string ask = "{\"question_flag\": \"montagues\", \"question_match_score\": 0.8}";

        demo.HandleReply(ask);
        Do("wait 1");
        Assert.Equal(0.45f, Character.currentEmotionalState, 3);
        // At emotion 0.45 the low variant of topic 1's first answer is used.
        Assert.Equal(topics.topicalResponses[1].firstResponse.responseLow, Reply);

        demo.HandleReply(ask);
        Do("wait 1");
        Assert.Equal(string.Format(topics.secondResponseGeneric.responseLow, "the Montagues"), Reply);

        demo.HandleReply(ask);
        Do("wait 1");
        Assert.Equal(0.55f, Character.currentEmotionalState, 3);
        // By the third ask emotion is 0.55 and the annoyed answer's high variant is used, with the
        // topic name filled in by string.Format.
        Assert.Equal(string.Format(topics.annoyedResponseGeneric.responseHigh, "the Montagues"), Reply);

        // At a match score of 0.3 the topic is not answered, and the dramatic strategy's line is
        // spoken instead.
        demo.HandleReply("{\"question_flag\": \"montagues\", \"question_match_score\": 0.3, \"dramatic_strategy\": \"appeal_to_honor\"}");
        Do("wait 3");
        Assert.Equal(Lines("CapuletDramatic").GetDialogues("appeal_to_honor_success")[0], Reply);
    }

    [Fact]
    public void CalmEndingThenResetStartsANewSession()
    {
        Start("CapuletVR");
        string session = Transcriber.SessionID;
        // The loop runs at most six turns and stops as soon as a terminal state is reached.
        for (int turn = 0; turn < 6 && !Character.HasReachedTerminalState; turn++) Send(0, 3);

        Assert.Equal(TerminalStateType.Calm, Character.ReachedTerminalState);
        Assert.Equal("Capulet appears to have found a moment of peace...", Find<TMP_Text>("CalmEndingText").text);
        Assert.Equal(1f, Find<CanvasGroup>("CalmEnding").alpha);
        Assert.False(Find<CanvasGroup>("AgitatedEnding").blocksRaycasts);
        Assert.Null(GameObject.Find("UserTranscription"));

        // Reset starts a new session ID, returns emotion and the slider to 0.5, and hides both the
        // calm screen and the reset button.
        Do("click ResetButton", "wait 1");
        Assert.NotEqual(session, Transcriber.SessionID);
        Assert.Equal(0.5f, Character.currentEmotionalState);
        Assert.Equal(0.5f, Find<Slider>("EmotionSlider").value);
        Assert.Equal(0f, Find<CanvasGroup>("CalmEnding").alpha);
        Assert.Null(GameObject.Find("ResetButton"));
    }

    [Fact]
    public void AgitatedEndingAndEscapeQuits()
    {
        Start("CapuletVR");
        for (int turn = 0; turn < 6 && !Character.HasReachedTerminalState; turn++) Send(3, 2);

        Assert.Equal(TerminalStateType.Agitated, Character.ReachedTerminalState);
        Assert.Equal("Consumed by agitation, Capulet's mind offers no respite...", Find<TMP_Text>("AgitatedEndingText").text);
        Assert.NotNull(GameObject.Find("ResetButton"));
        Do("key Escape");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void LoadedStrategySetReplacesBothManagersStrategies()
    {
        Start("CapuletVR");
        Do("select SceneDropdown 0", "click LoadButton");
        // Assert.Same checks that both managers now hold the very assets that Resources.Load
        // returns.
        Assert.Same(Lines("MacbethViolence"), Object.FindFirstObjectByType<DecisionMaker>().violencePreventionStrategies);
        Assert.Same(Lines("MacbethDramatic"), Object.FindFirstObjectByType<DialogueManager>().dramaticStrategies);
        Send(0, 3);
        Assert.Equal(Lines("MacbethDramatic").GetDialogues("appeal_to_honor_success")[0], Reply);
    }
}
