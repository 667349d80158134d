/*
 * Drives the main menu and in-game menus through text commands and reads the results back from
 * scene objects, the audio manager's music source and mixer, the cursor and the console.
 * GameObject.Find returns null for inactive objects, so a closed panel shows up as null. Sliders
 * and the mixer are linked in decibels: a slider value v is stored as 20·log10(v) dB.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 1, 2 and 18: the main menu, the volume settings and the cursor.</summary>
public class MenuTests : GameTest
{
    [Fact]
    public void PanelsOpenAndCloseAndMacbethLoadsWithGameMusic()
    {
        Start("MainMenuVR");
        Assert.Null(GameObject.Find("LevelSelectPanel"));
        Do("click InstructionsButton");
        Assert.NotNull(GameObject.Find("InstructionsPanel"));
        Do("click InstructionsBackButton", "click StartButton");
        Assert.Null(GameObject.Find("InstructionsPanel"));
        Assert.NotNull(GameObject.Find("LevelSelectPanel"));

        // The wait lets the scene load finish. After that MacbethVR is active, the menu's
        // StartButton is gone, and the music source has switched to the game track.
        Do("click MacbethButton", "wait 2.5");
        Assert.Equal("MacbethVR", SceneManager.GetActiveScene().name);
        Assert.Null(GameObject.Find("StartButton"));
        Assert.Equal("GameMusic", AudioManager.instance.musicSource.clip.name);
        Assert.True(AudioManager.instance.musicSource.isPlaying);
    }

    [Fact]
    public void CapuletLoadsAndQuitEndsTheProgram()
    {
        Start("MainMenuVR");
        Do("click StartButton", "click CapuletButton");
        Assert.Equal("CapuletVR", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Capulet"));
        Do("wait 1.5", "click MenuButton", "wait 2.5");
        Assert.Equal(1f, AudioManager.instance.musicSource.volume, 3); // the game music's fade was cut short by the menu's
        Do("click StartButton", "click CapuletButton");
        Do("click MenuButton", "click QuitButton");
        Assert.Equal("MainMenuVR", SceneManager.GetActiveScene().name);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void SlidersSyncFromTheMixerAndMoveIt()
    {
        Start("MainMenuVR");
        AudioMixer mixer = AudioManager.instance.masterMixer;
        // Sets music to 0.3 in decibels, about -10.46 dB, before the panel opens, so the slider
        // has to read its value back from the mixer.
        mixer.SetFloat("MusicVolume", 20f * Mathf.Log10(0.3f));
        Do("click SettingsButton");
        Assert.Equal(0.75f, Find<UnityEngine.UI.Slider>("MasterVolumeSlider").value, 3);
        Assert.Equal(0.3f, Find<UnityEngine.UI.Slider>("MusicVolumeSlider").value, 3);

        // Moving the slider to 0.5 writes about -6.02 dB, that is 20·log10(0.5), to the SFX
        // parameter.
        Do("slide SFXVolumeSlider 0.5");
        Assert.True(mixer.GetFloat("SFXVolume", out float db));
        Assert.Equal(20f * Mathf.Log10(0.5f), db, 3);
        Do("click SettingsBackButton");
        Assert.Null(GameObject.Find("SettingsPanel"));
    }

    [Fact]
    public void SettingsPanelTogglesInGame()
    {
        Start("CapuletVR");
        Do("click SettingsButton");
        // In CapuletVR the music slider reads 0.6 with no setup here.
        Assert.Equal(0.6f, Find<UnityEngine.UI.Slider>("MusicVolumeSlider").value, 3);
        Do("click SettingsButton");
        Assert.Null(GameObject.Find("SettingsPanel"));
    }

    [Fact]
    public void CustomCursorIsSetAtSceneStartAndCanBeReset()
    {
        Start("MainMenuVR");
        Assert.Equal("Dagger", Cursor.currentTexture.name);
        Object.FindFirstObjectByType<CursorManager>().ResetCursor();
        Assert.Null(Cursor.currentTexture);
    }

    [Fact]
    public void PipedCommandsWaitForTheFirstFrame()
    {
        var screen = new System.IO.StringWriter();
        System.IO.TextWriter console = System.Console.Out;
        // The four piped lines are read as commands until quit, and show prints the scene name
        // only after both clicks have taken effect.
        System.Console.SetIn(new System.IO.StringReader("click StartButton\nclick MacbethButton\nshow\nquit\n"));
        System.Console.SetOut(screen);
        // Output is restored in finally, so a failing run does not leave the console writing into
        // the buffer.
        try { Program.Main(new string[0]); }
        finally { System.Console.SetOut(console); }
        Assert.Contains("Scene: MacbethVR\n", screen.ToString());
    }

    [Fact]
    public void MistypedKeysAndNumbersAreReportedAndPlayGoesOn()
    {
        Start("CapuletVR");
        var screen = new System.IO.StringWriter();
        System.IO.TextWriter console = System.Console.Out;
        System.Console.SetOut(screen);
        // Each malformed command is reported with a "> " line and then skipped, and a missing
        // argument is reported as ''. The settings panel is opened first so the music slider
        // exists to be slid.
        try { Do("key Foo", "wait", "select ViolenceDropdown", "click SettingsButton", "slide MusicVolumeSlider loud", "select ViolenceDropdown 2"); }
        finally { System.Console.SetOut(console); }
        foreach (string said in new[] { "> No key named 'Foo'\n", "> '' is not a number of seconds\n", "> '' is not an option number\n", "> 'loud' is not a number\n" })
            Assert.Contains(said, screen.ToString());
        // The last, well-formed select still applies, so the earlier errors did not stop play.
        Assert.Equal(2, Find<TMPro.TMP_Dropdown>("ViolenceDropdown").value);
    }
}
