/*
 * Plays the MacbethVR opening cinematic through its full length and with a key skip at two points,
 * and checks that CapuletVR begins directly in gameplay. Every MacbethVR path finishes with the
 * same checks in AssertAtEndState, so a full run and a skipped run have to leave identical scene
 * state.
 */
using UnityEngine;
using Xunit;

/// <summary>Job 3: the opening cinematic of MacbethVR, its skip, and CapuletVR going straight to gameplay.</summary>
public class CinematicTests : GameTest
{
    /// <summary>
    /// The end state puts Macbeth within 0.05 m of the final point on the ground plane, places the
    /// camera exactly at the swoop end, turns Macbeth toward the camera within about 8 degrees,
    /// shows the gameplay UI and enables the transcriber.
    /// </summary>
    private static void AssertAtEndState()
    {
        Transform macbeth = GameObject.Find("Macbeth").transform;
        Transform camera = GameObject.Find("Main Camera").transform;
        Vector3 offPoint = GameObject.Find("FinalInteractionPoint").transform.position - macbeth.position;
        Assert.True(new Vector2(offPoint.x, offPoint.z).magnitude < 0.05f, $"Macbeth stands {offPoint} off his final point");
        Assert.Equal(GameObject.Find("SwoopEndPoint").transform.position, camera.position);
        Vector3 toCamera = camera.position - macbeth.position;
        // Zeroing the height makes only horizontal facing count toward the dot product.
        toCamera.y = 0f;
        Assert.True(Vector3.Dot(macbeth.forward, toCamera.normalized) > 0.99f);
        Assert.NotNull(GameObject.Find("EmotionSlider"));
        Assert.Null(GameObject.Find("SkipPrompt"));
        Assert.True(Object.FindFirstObjectByType<Transcriber>().enabled);
    }

    [Fact]
    public void CinematicSwoopsPacesWalksTurnsAndStartsGameplay()
    {
        Start("MacbethVR");
        Transform macbeth = GameObject.Find("Macbeth").transform;
        Assert.True(AudioManager.instance.narrationSource.isPlaying);
        Assert.Equal(GameObject.Find("SwoopStartPoint").transform.position, GameObject.Find("Main Camera").transform.position);
        Assert.NotNull(GameObject.Find("SkipPrompt"));
        Assert.False(Object.FindFirstObjectByType<Transcriber>().enabled);

        // Both extremes begin at 0, so they record only how far Macbeth moves past the origin on
        // each side during 32 one-second samples.
        float leftmost = 0f, rightmost = 0f;
        for (int second = 0; second < 32; second++)
        {
            Engine.Run(1f);
            leftmost = Mathf.Min(leftmost, macbeth.position.x);
            rightmost = Mathf.Max(rightmost, macbeth.position.x);
        }
        Assert.True(leftmost < -1.9f && rightmost > 1.9f, $"paced between {leftmost} and {rightmost}");
        Assert.Null(GameObject.Find("EmotionSlider"));

        // 12 more seconds, 44 s in total, reach the end of the cinematic.
        Engine.Run(12f);
        AssertAtEndState();
    }

    [Fact]
    public void AnyKeySkipsToTheEndState()
    {
        Start("MacbethVR");
        Engine.Run(3f);
        Do("key any");
        // Skipping at 3 s stops the narration at once.
        Assert.False(AudioManager.instance.narrationSource.isPlaying);
        AssertAtEndState();
    }

    [Fact]
    public void AnyKeyDuringTheFinalWalkStartsGameplayOnce()
    {
        Start("MacbethVR");
        Engine.Run(33.2f);
        Do("key any", "wait 3");
        AssertAtEndState();
        // Exactly one switch line in the log means a skip late in the cinematic does not start
        // gameplay a second time.
        Assert.Single(log, l => l == "GameManager: Switching to Gameplay Mode.");
    }

    [Fact]
    public void CapuletStartsInGameplay()
    {
        Start("CapuletVR");
        Assert.NotNull(GameObject.Find("EmotionSlider"));
        Assert.True(Object.FindFirstObjectByType<Transcriber>().enabled);
        Assert.Null(GameObject.Find("SkipPrompt"));
    }
}
