/*
 * Feeds reply strings straight to the LLMOutput parsers and checks which fields keep their
 * defaults. A JSON reply sets hasRichData; malformed, empty or null JSON and the key-value form
 * leave it false.
 */
using UnityEngine;
using Xunit;

/// <summary>Job 22: the server's reply parsed into LLMOutput.</summary>
public class ReplyParsingTests : EngineTest
{
    [Fact]
    public void JsonReplyFillsDefaultsAndRichData()
    {
        var handler = new GameObject("Handler").AddComponent<JSONHandler>();
        // An empty tone and a null question_flag fall back to Neutral and none. Absent fields take
        // none_detected or None.
        LLMOutput output = handler.ParseJSON("{\"violence_prevention_strategy\": \"active_listening\", \"tone\": \"\", \"question_flag\": null, \"contains_threat\": true, \"confidence_score\": 0.9}");

        Assert.True(output.hasRichData);
        Assert.Equal("active_listening", output.violence_prevention_strategy);
        Assert.Equal("none_detected", output.dramatic_strategy);
        Assert.Equal("Neutral", output.tone);
        Assert.Equal("none", output.question_flag);
        Assert.Equal("None", output.question_match);
        Assert.True(output.contains_threat);
        Assert.Equal(0.9f, output.confidence_score);
    }

    [Fact]
    public void BadJsonGivesTheDefaultOutput()
    {
        foreach (string reply in new[] { "not json {", "", "null" })
        {
            LLMOutput output = LLMOutput.ParseJsonFormat(reply);
            Assert.False(output.hasRichData);
            Assert.Equal("none_detected", output.violence_prevention_strategy);
            Assert.Equal("none_detected", output.dramatic_strategy);
        }
    }

    [Fact]
    public void SimpleKeyValueForm()
    {
        // Short keys such as Dramatic are accepted and quotes are stripped. The item with no colon
        // is skipped. Tone is not taken from this form, so it stays Neutral.
        LLMOutput output = LLMOutput.ParseSimpleStringFormat("violence_prevention: \"redirection\", Dramatic: mention_guilt, junk, tone: Aggressive");
        Assert.Equal("redirection", output.violence_prevention_strategy);
        Assert.Equal("mention_guilt", output.dramatic_strategy);
        Assert.Equal("Neutral", output.tone);
        Assert.False(output.hasRichData);
    }
}
