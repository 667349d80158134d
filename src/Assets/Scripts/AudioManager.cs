/*
 * Keeps one persistent audio controller that plays looping music, pitch-varied or plain one-shot
 * effects and narration through separate AudioSources, and maps 0–1 volume values to decibel
 * parameters on an AudioMixer. Awake keeps the first instance across scene loads, destroys later
 * copies and applies the starting volumes once, then Start plays the menu music. Music changes go
 * either straight through PlayMusic or through a coroutine that fades the current track out and
 * the new one in. TransitionToMusic and that coroutine share a stored volume level and a coroutine
 * handle. The volume setters and getters convert between linear values and decibels in opposite
 * directions, so a slider can read back what it set.
 */
using UnityEngine;
using System.Collections; 
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; other scripts reach the manager through it.
    /// </summary>
    public static AudioManager instance;

    [Header("Audio Sources")]
    [Tooltip("The dedicated AudioSource for playing music tracks.")]
    public AudioSource musicSource;
    [Tooltip("The dedicated AudioSource for playing sound effects.")]
    public AudioSource sfxSource;
    [Tooltip("The dedicated AudioSource for narration or voiceovers.")]
    public AudioSource narrationSource;

    [Header("Audio Clips")]
    [Tooltip("The music clip for the main menu.")]
    public AudioClip menuMusic;
    [Tooltip("The music clip for the main game scene.")]
    public AudioClip gameMusic;
    [Tooltip("A sound effect for UI button clicks.")]
    public AudioClip uiClickSfx;
    [Tooltip("An audio clip for scene excerpts or narration.")]
    public AudioClip sceneExcerptClip;

    [Header("Audio Mixer")]
    [Tooltip("The main Audio Mixer for the game.")]
    public AudioMixer masterMixer;
    /// <summary>
    /// Names of exposed mixer parameters; if one is missing from masterMixer, GetNormalizedVolume
    /// falls back to 0.75.
    /// </summary>
    private const string MASTER_VOL_KEY = "MasterVolume";
    private const string MUSIC_VOL_KEY = "MusicVolume";
    private const string SFX_VOL_KEY = "SFXVolume";

    [Header("SFX Randomization")]
    [Tooltip("The minimum pitch for randomized UI clicks.")]
    [Range(0.1f, 2f)]
    public float minPitch = 0.9f;
    [Tooltip("The maximum pitch for randomized UI clicks.")]
    [Range(0.1f, 2f)]
    public float maxPitch = 1.1f;

    [Header("Settings")]
    [Tooltip("The duration in seconds for music to fade.")]
    public float fadeDuration = 1f;
    
    /// <summary>
    /// The 0.0001 floor keeps Log10 finite: 0.0001 becomes -80 dB, while 0 would give negative
    /// infinity.
    /// </summary>
    [Header("Initial Volume Levels")]
    [Tooltip("The starting volume for the master channel (0 to 1).")]
    [Range(0.0001f, 1f)] // VERY low complete silence risk if 0
    public float initialMasterVolume = 0.75f;
    [Tooltip("The starting volume for the music channel (0 to 1).")]
    [Range(0.0001f, 1f)] // VERY low complete silence risk if 0
    public float initialMusicVolume = 0.6f; 
    [Tooltip("The starting volume for the SFX channel (0 to 1).")]
    [Range(0.0001f, 1f)] // VERY low complete silence risk if 0
    public float initialSfxVolume = 0.8f;   
    
    /// <summary>
    /// Non-null only while a fade runs; TransitionToMusic uses it to stop an unfinished fade, and
    /// the coroutine clears it when done.
    /// </summary>
    private Coroutine _musicFadeCoroutine;
    private float _musicVolume; // The music source's level before a fade, which the fade returns to

       void Awake()
    {
        // Any later copy destroys itself before touching the mixer, so the starting volumes are
        // applied only once and later changes are kept.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            
            SetInitialVolumes(); // <--- Set initial volumes when the instance is created

        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    void Start() 
    {
        PlayMusic(menuMusic);
    }

    public void PlayMusic(AudioClip musicClip)
    {
        // A clip that is already loaded and playing is left alone so it doesn't restart; the same
        // clip, if stopped, is started again.
        if (musicClip == null || (musicSource.clip == musicClip && musicSource.isPlaying))
            return;

        musicSource.loop = true;
        musicSource.clip = musicClip;
        musicSource.Play();
    }

    public void TransitionToMusic(AudioClip newClip)
    {
        // Unlike PlayMusic, the same clip is skipped here even when it isn't playing.
        if (newClip == null || musicSource.clip == newClip)
            return;

        // The level is captured only when no fade is running, so an interrupted fade doesn't take
        // the partly faded volume and the new fade still returns to the level from before the
        // first fade.
        if (_musicFadeCoroutine != null)
        {
            StopCoroutine(_musicFadeCoroutine);
        }
        else
        {
            _musicVolume = musicSource.volume;
        }
        _musicFadeCoroutine = StartCoroutine(FadeAndSwitchMusic(newClip));
    }

    public void PlayUIClick()
    {
        PlayRandomizedSFX(uiClickSfx, minPitch, maxPitch);
    }

    public void PlayRandomizedSFX(AudioClip clip, float minPitch, float maxPitch)
    {
        if (clip == null || sfxSource == null)
            return;
        
        // The parameters, not the fields of the same name, set the range; the pitch stays on the
        // shared sfxSource until PlaySFX resets it to 1.
        this.sfxSource.pitch = Random.Range(minPitch, maxPitch);
        this.sfxSource.PlayOneShot(clip);
    }

    public void PlaySFX(AudioClip sfxClip)
    {
        if (sfxClip == null)
            return;

        sfxSource.pitch = 1f;
        sfxSource.PlayOneShot(sfxClip);
    }

    public void PlayNarration(AudioClip clip)
    {
        if (clip == null || narrationSource == null)
            return;
            
        // Assigning the clip and calling Play replaces any narration already playing, unlike the
        // overlapping one-shots on sfxSource.
        narrationSource.clip = clip;
        narrationSource.Play();
    }

    public void StopNarration()
    {
        if (narrationSource != null && narrationSource.isPlaying)
        {
            narrationSource.Stop();
        }
    }

    private void SetInitialVolumes()
    {
        // Apply the Inspector-defined values to the AudioMixer
        SetMasterVolume(initialMasterVolume);
        Debug.Log("Initial Master Volume set to: " + initialMasterVolume);
        SetMusicVolume(initialMusicVolume);
        Debug.Log("Initial Music Volume set to: " + initialMusicVolume);
        SetSfxVolume(initialSfxVolume);
        Debug.Log("Initial SFX Volume set to: " + initialSfxVolume);
    }
    //
    // These functions translate the UI slider's 0-1 value to the mixer's log scale (dB)
    //
    public void SetMasterVolume(float volume)
    {
        // Decibels are 20 × log10 of the linear value: 1 gives 0 dB, 0.5 about -6 dB, 0.0001 gives
        // -80 dB; the music and SFX setters use the same formula on their own parameters.
        masterMixer.SetFloat(MASTER_VOL_KEY, Mathf.Log10(volume) * 20);
    }
    public void SetMusicVolume(float volume)
    {
        masterMixer.SetFloat(MUSIC_VOL_KEY, Mathf.Log10(volume) * 20);
    }
    public void SetSfxVolume(float volume)
    {
        masterMixer.SetFloat(SFX_VOL_KEY, Mathf.Log10(volume) * 20);
    }

    public float GetMasterVolume() 
    { 
        return GetNormalizedVolume(MASTER_VOL_KEY);
    }
    public float GetMusicVolume() 
    { 
        return GetNormalizedVolume(MUSIC_VOL_KEY);
    }
    public float GetSfxVolume() 
    { 
        return GetNormalizedVolume(SFX_VOL_KEY);
    }
    
    /// <summary>
    /// Inverts the setters' formula, so -6.02 dB reads back as about 0.5 and a slider returns to
    /// where it was set; mixer values above 0 dB come back above 1.
    /// </summary>
    private float GetNormalizedVolume(string parameterName)
    {
        float value;
        // Get the dB value from the mixer
        if (masterMixer.GetFloat(parameterName, out value))
        {
            // Convert back from dB to normalized (0 to 1)
            // (10^(dB/20))
            return Mathf.Pow(10, value / 20);
        }
        // Default return if the parameter is not found
        return 0.75f; 
    }

    /// <summary>
    /// Fades out over fadeDuration, swaps clips, then fades in to _musicVolume over the same time;
    /// with fadeDuration 1 and a start volume of 0.8, the volume is 0.4 half a second in. If
    /// fadeDuration is 0 or less, both loops are skipped and the clip switches at once at full
    /// _musicVolume.
    /// </summary>
    IEnumerator FadeAndSwitchMusic(AudioClip newClip)
    {
        // Read when the coroutine starts, so after an interrupted fade the fade-out begins from
        // the partly faded level instead of jumping.
        float startVolume = musicSource.volume;
        float timer = 0f;

        while (timer < fadeDuration)
        {
            musicSource.volume = Mathf.Lerp(startVolume, 0f, timer / fadeDuration);
            timer += Time.deltaTime;
            yield return null;
        }
        
        // The last loop step stops short of 0, so the volume is forced to 0 and the new clip
        // starts silent.
        musicSource.Stop();
        musicSource.volume = 0f;
        musicSource.clip = newClip;
        musicSource.Play();
        timer = 0f;

        while (timer < fadeDuration)
        {
            musicSource.volume = Mathf.Lerp(0f, _musicVolume, timer / fadeDuration);
            timer += Time.deltaTime;
            yield return null;
        }

        musicSource.volume = _musicVolume;
        // Clearing the handle lets the next TransitionToMusic capture a fresh volume.
        _musicFadeCoroutine = null;
    }
}
