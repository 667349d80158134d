/*
 * Checks the character's thought bubbles, animation clips, drift correction, bone adjustments,
 * foot grounding and the legacy reaction animator in the CapuletVR scene. Each test loads the
 * scene with Start, drives input through Do or advances time with Engine.Step and Engine.Run, then
 * reads back what is visible: canvas children, the animator's clip and bones, and the capulet
 * transform. The Animator, Clip and Bone helpers look up the "Capulet" object again on every call,
 * so they always read the current scene.
 */
using System.Collections.Generic;
using System.Linq;
using CharacterAnimation;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Jobs 13, 14 and 21: the character's thoughts, his animation and the legacy reaction animator.</summary>
public class CharacterTests : GameTest
{
    private static Animator Animator => GameObject.Find("Capulet").GetComponent<Animator>();
    /// <summary>
    /// Single() throws unless layer 0 reports exactly one clip, so a frame where two clips blend
    /// fails the test instead of returning a name.
    /// </summary>
    private static string Clip => Animator.GetCurrentAnimatorClipInfo(0).Single().clip.name;
    private static Transform Bone(HumanBodyBones bone) => Animator.GetBoneTransform(bone);

    [Fact]
    public void SpaceShowsOneFadingBubblePerThoughtAroundTheAnchor()
    {
        Start("CapuletVR");
        Transform canvas = GameObject.Find("Canvas").transform;
        // Re-reads the canvas children on each call and counts only the instantiated bubble clones
        // sitting directly under it.
        IEnumerable<Transform> Bubbles() => canvas.Cast<Transform>().Where(t => t.name == "ThoughtBubble(Clone)");
        var seen = new HashSet<Transform>();
        var texts = new HashSet<string>();

        Do("key Space", "wait 0.5");
        Transform first = Bubbles().Single();
        // An alpha between 0.3 and 0.7 half a second after Space means the first bubble is partway
        // through its fade.
        Assert.InRange(first.GetComponent<CanvasGroup>().alpha, 0.3f, 0.7f);
        string trait = first.GetComponentInChildren<TMP_Text>().text;
        var map = Resources.Load<IntrospectionMap>("Introspection/MindMap");
        map.TryGetFragments("trait(Impulsive)", out var impulsive);
        map.TryGetFragments("trait(Authoritarian)", out var authoritarian);
        // The first bubble's text has to be one of the thoughts mapped to the two traits.
        Assert.Contains(trait, impulsive.Concat(authoritarian).Select(f => f.thoughtText));

        // 1200 frames of 1/60 s make 20 s of game time; the sets gather every bubble and every
        // text shown in that span.
        for (int frame = 0; frame < 60 * 20; frame++)
        {
            Engine.Step(1f / 60f);
            foreach (Transform bubble in Bubbles()) { seen.Add(bubble); texts.Add(bubble.GetComponentInChildren<TMP_Text>().text); }
        }
        Assert.Equal(7, seen.Count);
        // Seven distinct positions mean no two bubbles appeared at the same spot.
        Assert.Equal(7, seen.Select(b => b.position).Distinct().Count());
        Assert.Contains(map.mappings.Single(m => m.key == "stance(Neutral)").fragments[0].thoughtText, texts);
        // After the 20 s every bubble has been removed from the canvas.
        Assert.Empty(Bubbles());
    }

    [Fact]
    public void IdleThinkingReceiveAndResponseClips()
    {
        Start("CapuletVR");
        Assert.Equal("Idle_Calm", Clip);
        Object.FindFirstObjectByType<DemoManager>().SetThinkingIndicator(true);
        Engine.Step(1f / 60f);
        // One frame after the thinking indicator is turned on, the clip has already changed.
        Assert.Equal("Thinking", Clip);

        // Dropdown indices 3 and 2 produce the control-slipping receive clip, then the negative
        // response 1.5 s later, then the agitated idle after 4 s in all.
        Do("select ViolenceDropdown 3", "select DramaticDropdown 2", "click SendButton");
        Assert.Equal("Receive_FeelsControlSlipping", Clip);
        Do("wait 1.5");
        Assert.Equal("Response_Negative", Clip);
        Do("wait 2.5");
        Assert.Equal("Idle_Agitated", Clip);
    }

    [Fact]
    public void ABeliefTurningFalsePlaysItsTrueToFalseReceive()
    {
        Start("CapuletVR");
        Do("select ViolenceDropdown 1", "select DramaticDropdown 1", "click SendButton");
        // Indices 1 and 1 turn BelievesPlayerSincere false, and the receive clip named for that
        // belief fading plays.
        Assert.False(Object.FindFirstObjectByType<VivLiteCharacterState>().BelievesPlayerSincere);
        Assert.Equal("Receive_BelievesPlayerSincere_Fades", Clip);
        Do("wait 1.5");
        Assert.Equal("Response_Positive", Clip);
    }

    [Fact]
    public void DriftCorrectionReturnsToTheAnchorFacingTheCamera()
    {
        Start("CapuletVR");
        Transform capulet = GameObject.Find("Capulet").transform;
        // Starts about 0.72 m from the origin horizontally (the square root of 0.36 + 0.16) and
        // turned 120 degrees away.
        capulet.position = new Vector3(0.6f, 0f, -0.4f);
        capulet.rotation = Quaternion.Euler(0f, 120f, 0f);
        Do("wait 9");
        Assert.True(new Vector2(capulet.position.x, capulet.position.z).magnitude < 0.05f, $"at {capulet.position}");
        Assert.InRange(capulet.position.y, -0.1f, 0f);
        // A dot product above 0.99 allows roughly 8 degrees between the forward vector and +z.
        Assert.True(Vector3.Dot(capulet.forward, new Vector3(0f, 0f, 1f)) > 0.99f);

        var grounding = capulet.GetComponent<FootGroundingSystem>();
        capulet.position = new Vector3(0.6f, 0f, -0.4f);
        grounding.TriggerDriftCorrection(0.2f, 2f);
        Engine.Run(0.5f);
        Object.Destroy(GameObject.Find("FinalInteractionPoint"));
        // The second trigger starts with the anchor already destroyed.
        grounding.TriggerDriftCorrection(0.2f, 2f); // a new clip starts while the last is still correcting, with no anchor left
        Engine.Run(0.2f);
        Vector3 stopped = capulet.position;
        Engine.Run(3f);
        // Rounded to three decimals, x must not change during the 3 s after the anchor is gone.
        Assert.Equal(stopped.x, capulet.position.x, 3);
    }

    [Fact]
    public void LegOffsetsNeckTwistAndFootPlanting()
    {
        Start("CapuletVR");
        float left = Bone(HumanBodyBones.LeftUpperLeg).localEulerAngles.y, right = Bone(HumanBodyBones.RightUpperLeg).localEulerAngles.y;
        Engine.Step(1f / 60f);
        // DeltaAngle handles wraparound, so a change from 358 to 2 degrees counts as +4 rather
        // than -356.
        Assert.Equal(4f, Mathf.DeltaAngle(left, Bone(HumanBodyBones.LeftUpperLeg).localEulerAngles.y), 2);
        Assert.Equal(-4f, Mathf.DeltaAngle(right, Bone(HumanBodyBones.RightUpperLeg).localEulerAngles.y), 2);

        GameObject.Find("Main Camera").transform.position = new Vector3(10f, 1.75f, 0f);
        Engine.Step(1f / 60f);
        // Moving the camera 10 m along x has to turn the neck 30 degrees in local y.
        Assert.Equal(30f, Mathf.DeltaAngle(0f, Bone(HumanBodyBones.Neck).localEulerAngles.y), 1);

        var grounding = GameObject.Find("Capulet").GetComponent<FootGroundingSystem>();
        grounding.SetToeBaseGrounding(false);
        grounding.SetEnabled(false, true);
        Engine.Run(1f);
        Transform foot = Bone(HumanBodyBones.RightFoot);
        // With toe-base grounding off and the system disabled, the right foot settles at 0.05 m
        // after 1 s.
        Assert.Equal(0.05f, foot.position.y, 2);
        float planted = foot.position.x;
        // Pushes the foot 0.0005 m on each of 60 frames, 0.03 m in all, which would show at two
        // decimals if planting did not hold it.
        for (int frame = 0; frame < 60; frame++) { foot.position += new Vector3(0.0005f, 0f, 0f); Engine.Step(1f / 60f); }
        Assert.Equal(planted, foot.position.x, 2);

        grounding.SetToeBaseGrounding(true);
        grounding.SetEnabled(true, true);
        grounding.SetGroundHeight(0.5f);
        Engine.Run(2f);
        // With the ground raised to 0.5 m and grounding back on, the hips must end up between 1.2
        // and 1.5 m after 2 s.
        Assert.InRange(Bone(HumanBodyBones.Hips).position.y, 1.2f, 1.5f);
    }

    [Fact]
    public void LegacyReactionAnimatorSetsTriggersAndSpeaking()
    {
        Start("CapuletVR");
        var legacy = GameObject.Find("Capulet").GetComponent<CharacterAnimatorController>();
        // PlayReaction returns 2.27 for a known trigger; the exact float comparison needs that
        // precise value.
        Assert.Equal(2.27f, legacy.PlayReaction("PlayNod"));
        Assert.True(Animator.GetTrigger("PlayNod"));
        // An unknown reaction returns 0 and logs a not-found message naming the trigger.
        Assert.Equal(0f, legacy.PlayReaction("PlayJuggle"));
        Assert.Contains(log, l => l.Contains("'PlayJuggle' not found"));
        legacy.StartSpeaking();
        Assert.True(Animator.GetBool("IsSpeaking"));
        legacy.StopSpeaking();
        Assert.False(Animator.GetBool("IsSpeaking"));
    }
}
