using System;
using UnityEngine;

/// <summary>
/// Plays the music and the sound effects, each of which the player can turn off; the choice is kept
/// in PreferenceManager.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance = null;
    public static event Action<bool> onMusicToggleEvent;
    public static event Action<bool> onFXToggleEvent;

    public AudioSource musicSource;
    public AudioSource fxSource;
    /// <summary>
    /// One clip for each AudioClips value, in the enum's order.
    /// </summary>
    public AudioClip[] clips;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        musicSource.loop = true;
        musicSource.mute = !PreferenceManager.isMusicEnabled;
        musicSource.Play();
    }

    public void PlayOneShot(AudioClips clip)
    {
        if (PreferenceManager.isSFXEnabled)
            fxSource.PlayOneShot(clips[(int)clip]);
    }

    public void StopAllSFX()
    {
        fxSource.Stop();
    }

    public void ToggleMusic()
    {
        PreferenceManager.isMusicEnabled = !PreferenceManager.isMusicEnabled;
        musicSource.mute = !PreferenceManager.isMusicEnabled;
        if (onMusicToggleEvent != null)
            onMusicToggleEvent(musicSource.mute);
    }

    public void ToggleFX()
    {
        PreferenceManager.isSFXEnabled = !PreferenceManager.isSFXEnabled;
        if (!PreferenceManager.isSFXEnabled)
            StopAllSFX();
        if (onFXToggleEvent != null)
            onFXToggleEvent(!PreferenceManager.isSFXEnabled);
    }
}
