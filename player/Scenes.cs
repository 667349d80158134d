using System;
using System.Collections.Generic;
using System.Reflection;
using CharacterAnimation;
using SpeechBubble;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// What the scene files hold: the boot objects and the scenes MainMenuVR, MacbethVR and CapuletVR,
/// built from the game's components and its assets in Resources, with each field set and each
/// button wired as the scene's persistent listeners would be. No game logic lives here.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These names must match what Program passes to SceneManager.LoadScene.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("MainMenuVR", BuildMainMenu);
        // Both game scenes share one builder; the name picks the assets by path, e.g. "Macbeth"
        // loads Strategies/MacbethViolence.
        Engine.RegisterScene("MacbethVR", () => BuildGame("Macbeth"));
        Engine.RegisterScene("CapuletVR", () => BuildGame("Capulet"));
    }

    /// <summary>The persistent objects a boot scene holds; they keep themselves across scene loads.</summary>
    public static void Boot()
    {
        Engine.Build(() =>
        {
            new GameObject("FileLogger").AddComponent<FileLogger>();
            var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            audio.musicSource = new GameObject("MusicSource").AddComponent<AudioSource>();
            audio.sfxSource = new GameObject("SFXSource").AddComponent<AudioSource>();
            audio.narrationSource = new GameObject("NarrationSource").AddComponent<AudioSource>();
            // Parented under the AudioManager, the three sources share its lifetime: whatever
            // keeps or destroys that object does the same to them.
            foreach (AudioSource source in new[] { audio.musicSource, audio.sfxSource, audio.narrationSource }) source.transform.SetParent(audio.transform);
            audio.menuMusic = Resources.Load<AudioClip>("Audio/MenuMusic");
            audio.gameMusic = Resources.Load<AudioClip>("Audio/GameMusic");
            audio.uiClickSfx = Resources.Load<AudioClip>("Audio/UIClick");
            audio.sceneExcerptClip = Resources.Load<AudioClip>("Audio/MacbethExcerpt");
            audio.masterMixer = Resources.Load<AudioMixer>("Audio/MasterMixer");
            new GameObject("UGSInitializer").AddComponent<UGSInitializer>();
            new GameObject("TelemetryManager").AddComponent<TelemetryManager>();
        });
    }

    private static void BuildMainMenu()
    {
        Transform canvas = Canvas();
        new GameObject("CursorManager").AddComponent<CursorManager>().cursorTexture = Resources.Load<Texture2D>("Cursor/Dagger");
        var menu = canvas.gameObject.AddComponent<MainMenuController>();
        Text("Title", canvas, "Stay Thy Blade");
        Button("StartButton", canvas, menu.OnStartClicked);
        Button("InstructionsButton", canvas, menu.OnInstructionsClicked);
        Button("SettingsButton", canvas, menu.OnSettingsClicked);
        Button("QuitButton", canvas, menu.OnQuitClicked);

        menu.instructionsPanel = Ui("InstructionsPanel", canvas);
        Text("InstructionsText", menu.instructionsPanel.transform, "Speak to the character to calm him. Press R to start and stop speaking; Space shows his thoughts.");
        Button("InstructionsBackButton", menu.instructionsPanel.transform, menu.OnInstructionsBackClicked);

        // The menu and the settings controller hold the same three Slider objects, so a change
        // through either one shows in both.
        menu.settingsPanel = SettingsPanel(canvas, out SettingsPanelController settings);
        menu.masterVolumeSlider = settings.masterVolumeSlider;
        menu.musicVolumeSlider = settings.musicVolumeSlider;
        menu.sfxVolumeSlider = settings.sfxVolumeSlider;
        Button("SettingsBackButton", menu.settingsPanel.transform, menu.OnSettingsBackClicked);

        menu.levelSelectPanel = Ui("LevelSelectPanel", canvas);
        Button("MacbethButton", menu.levelSelectPanel.transform, menu.OnMacbethClicked);
        Button("CapuletButton", menu.levelSelectPanel.transform, menu.OnCapuletClicked);
        Button("LevelSelectBackButton", menu.levelSelectPanel.transform, menu.OnLevelSelectBackClicked);
    }

    private static void BuildGame(string characterName)
    {
        var secrets = Resources.Load<SecretsConfig>("Secrets/Secrets");
        var violence = Resources.Load<Strategies>($"Strategies/{characterName}Violence");
        var dramatic = Resources.Load<Strategies>($"Strategies/{characterName}Dramatic");

        // --- Stage ---
        Transform finalPoint = Point("FinalInteractionPoint", Vector3.zero);
        Transform swoopStart = Point("SwoopStartPoint", new Vector3(4f, 3f, 7f));
        Transform swoopEnd = Point("SwoopEndPoint", new Vector3(0f, 1.6f, 2.5f));
        // The end pose sits 2.5 m in front of the origin at eye height and faces -z, back toward
        // the character's final point.
        swoopEnd.rotation = Quaternion.LookRotation(new Vector3(0f, 0f, -1f));
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        // The camera starts at the end pose; the swoop controller moves it from there.
        camera.transform.position = swoopEnd.position;
        camera.transform.rotation = swoopEnd.rotation;

        // --- Character ---
        GameObject character = Character(characterName, camera.transform, finalPoint);
        // Every character starts at the final point, but Macbeth is moved to PatrolPointA below,
        // so this order matters.
        character.transform.position = finalPoint.position;
        if (characterName == "Macbeth")
        {
            // Only Macbeth paces through the opening cinematic.
            var pacing = character.AddComponent<PacingController>();
            pacing.patrolPoints = new[] { Point("PatrolPointA", new Vector3(-2f, 0f, -1.5f)), Point("PatrolPointB", new Vector3(2f, 0f, -1.5f)) };
            character.transform.position = pacing.patrolPoints[0].position;
        }
        // Faces +z, toward the camera and the player at z 2.5.
        character.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 0f, 1f));
        var swoop = camera.AddComponent<CameraSwoopController>();
        swoop.startPoint = swoopStart;
        swoop.endPoint = swoopEnd;
        swoop.lookAtTarget = character.transform;

        // --- UI ---
        Transform canvas = Canvas();
        var systems = new GameObject("GameSystems");
        var game = systems.AddComponent<GameManager>();
        var demo = systems.AddComponent<DemoManager>();
        var dialogue = systems.AddComponent<DialogueManager>();
        var decisions = systems.AddComponent<DecisionMaker>();
        var transcriber = systems.AddComponent<Transcriber>();
        var feedback = systems.AddComponent<FeedbackManager>();
        var advisor = systems.AddComponent<Advisor>();
        systems.AddComponent<CursorManager>().cursorTexture = Resources.Load<Texture2D>("Cursor/Dagger");

        GameObject emotion = Ui("EmotionSlider", canvas, typeof(Slider));
        var emotionSlider = emotion.AddComponent<EmotionalStateSlider>();
        emotionSlider.emotionalStateSlider = emotion.GetComponent<Slider>();
        GameObject skip = Text("SkipPrompt", canvas, "Press any key to skip").gameObject;
        // Hidden at start, so GameObject.Find cannot reach it until something activates it.
        skip.SetActive(false);

        CanvasGroup response = Panel("DialogueResponse", canvas);
        TMP_Text responseText = Text("DialogueText", response.transform, "");
        var resizer = response.gameObject.AddComponent<TextBackgroundResizer>();
        // The background is the response panel itself, starting at the same 800x80 that every text
        // label gets.
        resizer.BGPanel = (RectTransform)response.transform;
        resizer.BGPanel.sizeDelta = new Vector2(800f, 80f);
        resizer.TextComponent = responseText;
        resizer.AdjustCanvasSizeToLines = true;
        GameObject transcription = Ui("UserTranscription", canvas);
        TMP_Text transcriptionText = Text("TranscriptionText", transcription.transform, "");
        CanvasGroup thinking = Panel("ThinkingIndicator", canvas);
        Text("ThinkingText", thinking.transform, "Thinking...");
        CanvasGroup listening = Panel("ListeningIndicator", canvas);
        Text("ListeningText", listening.transform, "Listening...");
        CanvasGroup calm = Panel("CalmEnding", canvas);
        CanvasGroup agitated = Panel("AgitatedEnding", canvas);

        // The GameObjects, not the Buttons, are kept so the managers can show and hide them.
        GameObject reset = Button("ResetButton", canvas, demo.ResetExperience).gameObject;
        GameObject quit = Button("QuitButton", canvas, demo.QuitGame).gameObject;
        Button("MenuButton", canvas, demo.ReturnToMainMenu);
        Button("SettingsButton", canvas, demo.ToggleSettingsPanel);
        // Hidden at start. This panel's controller is dropped, since nothing here reads its
        // sliders.
        GameObject settingsPanel = SettingsPanel(canvas, out _);
        settingsPanel.SetActive(false);

        // --- Game systems ---
        game.transcriber = transcriber;
        game.macbethObject = character;
        game.characterName = characterName;
        game.cameraSwoopController = swoop;
        game.macbethFinalInteractionPoint = finalPoint;
        game.emotionSliderObject = emotion;
        game.skipPromptObject = skip;
        game.resetButton = reset;
        game.dialogueResponseText = response.gameObject;
        game.userTranscriptionText = transcription;
        game.quitButton = quit;

        // The decision maker and the dialogue manager share the same strategy assets, so both read
        // one set for this character.
        decisions.violencePreventionStrategies = dialogue.violencePreventionStrategies = violence;
        decisions.dramaticStrategies = dialogue.dramaticStrategies = dramatic;
        dialogue.interactiveDialogueCanvasGroup = response;
        dialogue.interactiveDialogueText = responseText;
        dialogue.calmEndingCanvasGroup = calm;
        dialogue.calmEndingText = Text("CalmEndingText", calm.transform, "");
        dialogue.agitatedEndingCanvasGroup = agitated;
        dialogue.agitatedEndingText = Text("AgitatedEndingText", agitated.transform, "");

        demo.secrets = secrets;
        demo.topicalDialogueConfig = Resources.Load<TopicalDialogueConfig>($"Topics/{characterName}Topics");
        demo.decisionMaker = decisions;
        demo.dialogueManager = dialogue;
        demo.characterState = character.GetComponent<VivLiteCharacterState>();
        demo.vivLiteAnimator = character.GetComponent<VivLiteAnimator>();
        demo.emotionalStateSlider = emotionSlider;
        demo.userTranscriptionTextObject = transcription;
        demo.thinkingIndicatorCanvasGroup = thinking;
        demo.settingsPanel = settingsPanel;
        demo.resetButtonObject = reset;
        demo.calmEndingMessage = $"{characterName} appears to have found a moment of peace...";
        demo.agitatedEndingMessage = $"Consumed by agitation, {characterName}'s mind offers no respite...";

        transcriber.demoManagerRef = demo;
        transcriber.displayText = transcriptionText;
        transcriber.listeningIndicatorCanvasGroup = listening;
        transcriber.maxRecordingDuration = 60;

        CanvasGroup feedbackPanel = Panel("FeedbackPanel", canvas);
        feedback.feedbackPanelObject = feedbackPanel.gameObject;
        feedback.userDescriptionInput = Ui("FeedbackInput", feedbackPanel.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        // Created with no persistent listener, unlike the buttons above.
        feedback.submitFeedbackButton = Button("SubmitButton", feedbackPanel.transform);
        feedback.cancelFeedbackButton = Button("CancelButton", feedbackPanel.transform);
        feedback.contextDisplay = Text("FeedbackContext", feedbackPanel.transform, "");
        feedback.openFeedbackButton = Button("ReportButton", canvas);
        // One button object serves both the feedback manager and the game manager.
        game.reportButton = feedback.openFeedbackButton.gameObject;
        feedback.transcriberRef = transcriber;

        advisor.secrets = secrets;
        advisor.characterName = characterName;
        advisor.askButton = Button("AskButton", canvas);
        advisor.adviceWindow = Ui("AdviceWindow", canvas, typeof(ScrollRect));
        advisor.adviceScrollRect = advisor.adviceWindow.GetComponent<ScrollRect>();
        advisor.adviceText = Text("AdviceText", advisor.adviceWindow.transform, "");
        advisor.closeButton = Button("CloseAdviceButton", canvas);

        // --- Demo mode ---
        var selector = Ui("StrategySelector", canvas).AddComponent<StrategySelectorUI>();
        selector.violenceDropdown = Ui("ViolenceDropdown", selector.transform, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        selector.dramaticDropdown = Ui("DramaticDropdown", selector.transform, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        selector.sendButton = Button("SendButton", selector.transform);
        selector.demoManager = demo;
        selector.decisionMaker = decisions;
        var sceneLoader = Ui("SceneSelector", canvas).AddComponent<SceneLoader>();
        sceneLoader.sceneDropdown = Ui("SceneDropdown", sceneLoader.transform, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
        sceneLoader.loadButton = Button("LoadButton", sceneLoader.transform);
        // The loader gets both strategy sets whichever character this scene holds.
        foreach (string set in new[] { "Macbeth", "Capulet" })
        {
            sceneLoader.sceneStrategies.Add(new SceneData { sceneName = set, violenceStrategies = Resources.Load<Strategies>($"Strategies/{set}Violence"), dramaticStrategies = Resources.Load<Strategies>($"Strategies/{set}Dramatic") });
        }
        sceneLoader.demoManager = demo;
        sceneLoader.decisionMaker = decisions;
        sceneLoader.dialogueManager = dialogue;

        // --- Thoughts ---
        var thoughts = systems.AddComponent<IntrospectionUIManager>();
        thoughts.targetCharacter = character;
        // The head bone the Animator reports; the XR player also takes it below as the character's
        // head.
        thoughts.bubbleAnchor = character.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
        thoughts.bubbleParent = (RectTransform)canvas;
        GameObject bubble = ThoughtBubble();
        thoughts.thoughtPrefabs = new List<ThoughtUIMapping>();
        // Every thought category maps to the same bubble prefab.
        foreach (ThoughtCategory category in Enum.GetValues(typeof(ThoughtCategory))) thoughts.thoughtPrefabs.Add(new ThoughtUIMapping { category = category, prefab = bubble });

        // --- VR player ---
        var player = new GameObject("XRPlayer");
        player.transform.position = new Vector3(0f, 0f, 2.5f);
        var xr = player.AddComponent<XRPlayer>();
        xr.playerInput = player.AddComponent<PlayerInput>();
        // A non-public field, so it is set by reflection like the scene's serialized value.
        Set(xr, "transcriber", transcriber);
        xr.Head = Point("PlayerHead", new Vector3(0f, 1.6f, 2.5f));
        xr.Head.rotation = Quaternion.LookRotation(new Vector3(0f, 0f, -1f));
        // SetParent keeps world position by default, so the head stays at eye height 2.5 m from
        // the origin, facing -z like the camera's end pose.
        xr.Head.SetParent(player.transform);
        xr.Macbeth = character.transform;
        xr.MacbethHead = thoughts.bubbleAnchor;
        xr.statsText = Text("StatsText", canvas, "");
        xr.FixHeight = true;
        var pulser = new GameObject("TranscribePulser").AddComponent<ButtonPulser>();
        // With worldPositionStays false the pulser keeps local zero, landing on the player's
        // origin at (0, 0, 2.5).
        pulser.transform.SetParent(player.transform, false);
        pulser.EndPosition = new Vector3(0f, 0.05f, 0f);
        pulser.InstructionalText = Text("TranscribeInstruction", canvas, "Press the trigger to speak").gameObject;
        pulser.Line = Ui("TranscribeLine", canvas);

        // --- Design testing tools ---
        var tools = new GameObject("DesignTools");
        var headless = tools.AddComponent<HeadlessTester>();
        headless.targetCharacter = demo.characterState;
        headless.decisionMaker = decisions;
        // The same hypothesis asset also feeds the auto tester below.
        headless.activeHypothesis = Resources.Load<HypothesisTest>("Testing/ListenBeatsProvoke");
        headless.profilesToRun.Add(Resources.Load<PlayerProfile>("Testing/Profiles/Listener"));
        var auto = tools.AddComponent<VivLiteAutoTester>();
        auto.targetCharacter = demo.characterState;
        auto.decisionMaker = decisions;
        auto.designHypotheses.Add(headless.activeHypothesis);
    }

    private static GameObject Character(string characterName, Transform camera, Transform anchor)
    {
        var character = new GameObject(characterName);
        // Bone heights in character space: feet at 1 - 0.45 - 0.4 = 0.15, neck at 1 + 0.3 + 0.25 =
        // 1.55, head at 1.7.
        Transform hips = Bone("Hips", character.transform, new Vector3(0f, 1f, 0f));
        foreach (string side in new[] { "Left", "Right" })
        {
            Transform upper = Bone(side + "UpperLeg", hips, new Vector3(side == "Left" ? -0.1f : 0.1f, 0f, 0f));
            Transform lower = Bone(side + "LowerLeg", upper, new Vector3(0f, -0.45f, 0f));
            Transform foot = Bone(side + "Foot", lower, new Vector3(0f, -0.4f, 0f));
            Bone(side + "Toes", foot, new Vector3(0f, -0.05f, 0.12f));
        }
        Transform neck = Bone("Neck", Bone("Spine", hips, new Vector3(0f, 0.3f, 0f)), new Vector3(0f, 0.25f, 0f));
        Bone("Head", neck, new Vector3(0f, 0.15f, 0f));

        var animator = character.AddComponent<Animator>();
        animator.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animation/CharacterController");
        var grounding = character.AddComponent<FootGroundingSystem>();
        // The names must match the component's field names exactly; Set throws
        // MissingFieldException on any mismatch.
        Set(grounding, "animator", animator);
        Set(grounding, "anchorOrigin", anchor);
        Set(grounding, "lookTarget", camera);
        var adjuster = character.AddComponent<BoneRotationAdjuster>();
        Set(adjuster, "animator", animator);
        Set(adjuster, "leftUpperLegOffset", new Vector3(0f, 4f, 0f));
        var controller = character.AddComponent<CharacterAnimationController>();
        Set(controller, "config", Resources.Load<CharacterAnimationConfig>("Animation/AnimationConfig"));
        Set(controller, "footGrounding", grounding);
        foreach (string placeholder in new[] { "Idle_A", "Idle_B", "Action_A", "Action_B", "Walk", "Other_A", "Other_B" })
            Set(controller, "placeholder" + placeholder.Replace("_", ""), Resources.Load<AnimationClip>("Animation/Clips/Placeholder_" + placeholder));
        character.AddComponent<VivLiteAnimator>().animationController = controller;
        character.AddComponent<CharacterAnimatorController>();
        var gaze = character.AddComponent<GazeController>();
        gaze.neck = neck;
        gaze.lookat = camera;

        var state = character.AddComponent<VivLiteCharacterState>();
        foreach (string stance in new[] { "Neutral", "Defensive", "Vulnerable", "AssertingControl" }) state.allPossibleStances.Add(Resources.Load<Stance>("Stances/" + stance));
        // The default is whatever was loaded from Stances/Neutral, the first entry added.
        state.defaultStance = state.allPossibleStances[0];
        string[] traits = characterName == "Macbeth" ? new[] { "Paranoid", "Authoritarian", "Conflicted" } : new[] { "Impulsive", "Authoritarian" };
        foreach (string trait in traits) state.definingTraits.Add(Resources.Load<Trait>("Traits/" + trait));
        state.positiveReactionTriggers.AddRange(new[] { "PlayNod", "PlayAcknowledge", "PlayThank" });
        state.negativeReactionTriggers.AddRange(new[] { "PlayShake", "PlayAngry", "PlayDismiss" });
        character.AddComponent<VivLiteIntrospectionProvider>().introspectionMap = Resources.Load<IntrospectionMap>("Introspection/MindMap");
        return character;
    }

    private static GameObject ThoughtBubble() => Engine.Prefab(() =>
    {
        var bubble = new GameObject("ThoughtBubble", typeof(RectTransform), typeof(CanvasGroup), typeof(SpeechBubble_TMP));
        bubble.GetComponent<SpeechBubble_TMP>().dialogueText = Text("ThoughtText", bubble.transform, "");
        return bubble;
    });

    private static GameObject SettingsPanel(Transform canvas, out SettingsPanelController settings)
    {
        GameObject panel = Ui("SettingsPanel", canvas);
        settings = panel.AddComponent<SettingsPanelController>();
        settings.masterVolumeSlider = Ui("MasterVolumeSlider", panel.transform, typeof(Slider)).GetComponent<Slider>();
        settings.musicVolumeSlider = Ui("MusicVolumeSlider", panel.transform, typeof(Slider)).GetComponent<Slider>();
        settings.sfxVolumeSlider = Ui("SFXVolumeSlider", panel.transform, typeof(Slider)).GetComponent<Slider>();
        // Includes inactive children; a minimum above zero means no volume slider ever reports
        // exactly 0.
        foreach (Slider slider in panel.GetComponentsInChildren<Slider>(true)) slider.minValue = 0.0001f;
        return panel;
    }

    private static Transform Canvas()
    {
        GameObject canvas = Ui("Canvas", null);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
        return canvas.transform;
    }

    private static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        var types = new List<Type> { typeof(RectTransform) };
        types.AddRange(components);
        // RectTransform is always added first, so every UI object gets one before its other
        // components.
        var go = new GameObject(name, types.ToArray());
        // With worldPositionStays false, local values stay as set; a null parent makes the object
        // a root.
        go.transform.SetParent(parent, false);
        return go;
    }

    private static TMP_Text Text(string name, Transform parent, string text)
    {
        var label = Ui(name, parent, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>();
        label.text = text;
        ((RectTransform)label.transform).sizeDelta = new Vector2(800f, 80f);
        return label;
    }

    private static Button Button(string name, Transform parent, UnityAction onClick = null)
    {
        var button = Ui(name, parent, typeof(Button)).GetComponent<Button>();
        // A persistent listener, the kind a scene file stores, which onClick.Invoke calls like any
        // other.
        if (onClick != null) UnityEventTools.AddPersistentListener(button.onClick, onClick);
        return button;
    }

    private static CanvasGroup Panel(string name, Transform parent) => Ui(name, parent, typeof(CanvasGroup)).GetComponent<CanvasGroup>();

    private static Transform Point(string name, Vector3 position)
    {
        var point = new GameObject(name).transform;
        point.position = position;
        return point;
    }

    private static Transform Bone(string name, Transform parent, Vector3 localPosition)
    {
        var bone = new GameObject(name).transform;
        bone.SetParent(parent, false);
        bone.localPosition = localPosition;
        return bone;
    }

    /// <summary>Sets a [SerializeField] private field, as the scene file's serialized value does.</summary>
    private static void Set(object target, string field, object value)
    {
        // GetField with DeclaredOnly skips inherited fields, so each base type is searched in
        // turn, nearest first.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info != null) { info.SetValue(target, value); return; }
        }
        // An unknown name fails the scene build at once instead of leaving the field unset.
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
