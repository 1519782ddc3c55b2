/*
 * Keeps one persistent audio manager that plays music and short sounds from Resources, spawning a
 * prefab instance per clip and tracking it in lists. Update removes finished sounds, stops sounds
 * whose playback time jumps back, and pauses or resumes pausable sources when Time.timeScale
 * crosses 0.1. Volume and mute settings are read from PlayerPrefs in Awake and written back by
 * each setter. Music fades in and out over FadeTime on unscaled time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	public GameObject musicPrefab;
	public GameObject soundPrefab;
	public bool muteSound;
	public bool muteMusic;
	public bool pause;
	public string currentMusic;
    public const string PrefabPath = "Sounds/SoundManager";

	private static object _lock = new object();
	/// <summary>
	/// Set by OnDestroy of any SoundManager, after which Instance returns null for the rest of the
	/// run.
	/// </summary>
	private static bool applicationIsQuitting = false;
	
	private static SoundManager _instance;
	
	/// <summary>
	/// Sources owned elsewhere; this class only sets their mute flag and, if pausable, pauses them,
	/// and never destroys them.
	/// </summary>
	public List<AudioSource> externalSounds = new List<AudioSource>();
	public List<AudioSource> pausableSounds = new List<AudioSource>();
	public List<AudioSource> sounds = new List<AudioSource>();
	public List<AudioSource> musics = new List<AudioSource>();
	/// <summary>
	/// Sounds that have played past half their clip length, watched so that a later drop below half
	/// can be detected.
	/// </summary>
	public List<AudioSource> soundsChromeWorkaround = new List<AudioSource>();

	public float volumeSound = 1f;
	public float volumeMusic = 1f;
	public float FadeTime = 2f;

	/// <summary>
	/// Returns the scene's SoundManager, or instantiates the prefab at PrefabPath and keeps it
	/// across scene loads when none exists.
	/// </summary>
	public static SoundManager Instance
	{
		get
		{
			if (applicationIsQuitting) {
				Debug.LogWarning("[Singleton] Instance '" + typeof(SoundManager) + "' already destroyed on application quit." + " Won't create again - returning null.");
				return null;
			}
			
			lock(_lock) {
				if (_instance == null) {
					_instance = (SoundManager) FindObjectOfType(typeof(SoundManager));
					
					// With duplicates present the found instance is still returned, but the log
					// line for reuse is skipped.
					if (FindObjectsOfType(typeof(SoundManager)).Length > 1) {
						Debug.LogError("[Singleton] Something went really wrong " + " - there should never be more than 1 singleton!" + " Reopenning the scene might fix it.");
						return _instance;
					}
					
					if (_instance == null)
                    {
                        GameObject singleton = Instantiate(Resources.Load<GameObject>(PrefabPath));
						_instance = singleton.GetComponent<SoundManager>();
						singleton.name = "(singleton) " + typeof(SoundManager);
						
						DontDestroyOnLoad(singleton);
						
						Debug.Log("[Singleton] An instance of " + typeof(SoundManager) + " is needed in the scene, so '" + singleton + "' was created with DontDestroyOnLoad.");
					} else {
						Debug.Log("[Singleton] Using instance already created: " + _instance.gameObject.name);
					}
				}
				
				return _instance;
			}
		}
	}

	public void OnDestroy()
	{
		applicationIsQuitting = true;
	}
	
	public void Awake()
	{
		LoadSettings();
	}

	void Update()
	{
		// Collected before the pause state is refreshed below, so on the frame a pause begins,
		// pausable sounds are still playing and are not taken as finished.
		var soundsToRemove = sounds.FindAll(sound => sound.isPlaying == false);

		// A 2 s clip joins the watch list once its time passes 1.05 s.
		var longSounds = sounds.FindAll(sound => sound.time > ((sound.clip.length / 2f) + 0.05f));
		foreach (var sound in longSounds)
		{
			if (!soundsChromeWorkaround.Contains(sound))
			{
				soundsChromeWorkaround.Add(sound);
			}
		}

		foreach (var sound in soundsChromeWorkaround)
		{
			// A watched sound playing again before its midpoint has jumped back, for example by
			// restarting, and is stopped; the next frame then removes it as not playing.
			if (sound.isPlaying && sound.time < (sound.clip.length / 2f))
			{
				sound.Stop();
				Debug.Log("ChromeSoundBug workaround. Stop Sound: " + sound.clip.name);
			}
		}
			
		if (pause)
		{
			// Paused sources report isPlaying false, so pausable ones are spared while paused
			// instead of being destroyed.
			soundsToRemove.RemoveAll(source => pausableSounds.Contains(source));
		}

		foreach (var sound in soundsToRemove)
		{
			pausableSounds.Remove(sound);
			sounds.Remove(sound);
			soundsChromeWorkaround.Remove(sound);
			Destroy(sound.gameObject);
		}

        // Pause follows the time scale: 0.05 pauses, 0.1 or more resumes.
        var newPause = Time.timeScale < 0.1f;
        if (newPause != this.pause)
        {
            this.pause = newPause;
	        foreach (var sound in pausableSounds)
	        {
		        if (pause)
		        {
			        sound.Pause();
		        }
		        else
		        {
			        sound.UnPause();
		        }
	        }
        }
    }
    
    /// <summary>
    /// The source takes the current mute and pause state at once, but not the sound volume.
    /// </summary>
    public void AddToExternalSounds(AudioSource externalSound, bool pausable = false)
    {
        externalSound.mute = muteSound;
        externalSounds.Add(externalSound);
        if (pausable)
        {
            if (pause)
            {
                externalSound.Pause();
            }
            else
            {
                externalSound.UnPause();
            }
            pausableSounds.Add(externalSound);
        }
    }
    
    public void RemoveFromExternalSounds(AudioSource externalSound)
    {
        externalSounds.Remove(externalSound);
        pausableSounds.Remove(externalSound);
    }

	public void SetMusicVolume(float volume)
	{
		volumeMusic = volume;
		foreach (var music in musics)
		{
			// Kills any running fade so it cannot overwrite the volume set next.
			music.DOKill();
			music.volume = volumeMusic;
		}
		SaveSettings();
	}

	public float GetMusicVolume()
	{
		return volumeMusic;
	}

	public void SetMusicMuted(bool mute)
	{
		muteMusic = mute;
		foreach (var music in musics)
		{
			music.mute = muteMusic;
		}
		SaveSettings();
	}

	public bool GetMusicMuted()
	{
		return muteMusic;
	}

	public void SetSoundVolume(float volume)
	{
		volumeSound = volume;
		foreach (var sound in sounds)
		{
			sound.volume = volumeSound;
		}
		SaveSettings();
	}

	public float GetSoundVolume()
	{
		return volumeSound;
	}

	public void SetSoundMuted(bool mute)
	{
		muteSound = mute;
		foreach (var sound in sounds)
		{
			sound.mute = muteSound;
		}
		foreach (var sound in externalSounds)
		{
			sound.mute = muteSound;
		}
		SaveSettings();
	}

	public bool GetSoundMuted()
	{
		return muteSound;
	}

	/// <summary>
	/// Requesting the current track again does nothing, so it is not restarted.
	/// </summary>
	public void PlayMusic(string name)
	{
		if (currentMusic == name)
		{
			return;
		}

		currentMusic = name;

		StopAllMusics();

		// LoadClip adds another prefix, so the clip loads from "Sounds/Music/" plus the name.
		var clip = LoadClip("Music/" + name);
		GameObject music = Instantiate(musicPrefab);
		music.transform.parent = transform;
		AudioSource source = music.GetComponent<AudioSource>();
		source.clip = clip;
		source.mute = muteMusic;
		source.volume = 0f;
		source.Play();
		// Unscaled update lets the fade proceed while Time.timeScale is 0.
		source.DOFade(volumeMusic, FadeTime).SetUpdate(true);
		musics.Add(source);
	}
	
	public void PlaySound(string name, bool pausable = false)
	{
        // A sound is dropped when three sources with a clip of the same name are active or when
        // more than eight sounds exist, so at most nine play together.
        int sameClipCount = 0;
        foreach (var item in sounds)
        {
            // Compares with the loaded clip's asset name, so it matches only when the asset's name
            // equals the requested name.
            if (item.clip.name == name)
            {
                sameClipCount++;
            }
        }

        if (sameClipCount >= 3)
        {
            return;
        }

        if (sounds.Count > 8)
        {
            return;
        }

		var clip = LoadClip("Sounds/" + name);
		GameObject sound = Instantiate(soundPrefab);
		sound.transform.parent = transform;
		AudioSource source = sound.GetComponent<AudioSource>();
		source.clip = clip;
		source.mute = muteSound;
		source.volume = volumeSound;
		source.Play();
		sounds.Add(source);
		if (pausable)
		{
			if (pause)
			{
				source.Pause();
			}
			else
			{
				source.UnPause();
			}
			pausableSounds.Add(source);
		}
	}

	AudioClip LoadClip(string name)
	{
		return Resources.Load<AudioClip>("Sounds/" + name);
	}

	void StopAllMusics()
	{
		foreach (var music in musics)
		{
			var musicObject = music.gameObject;
			// The object is captured in a local so the completion callback destroys the right one
			// after the list is cleared.
			music.DOFade(0f, FadeTime).SetUpdate(true).OnComplete(()=>Destroy(musicObject));
		}
		musics.Clear();
	}

	/// <summary>
	/// Destroys each music object after FadeTime of unscaled time with no fade, and clears the list
	/// at once.
	/// </summary>
	void StopAllMusicsWithoutFadeWithDelay()
	{
		foreach (var music in musics)
		{
			StartCoroutine(DestroyWithUnscaledDelay(music.gameObject, FadeTime));
		}
		musics.Clear();
	}

	IEnumerator DestroyWithUnscaledDelay(GameObject gameObject, float delay)
	{
		var timer = delay;
		while (timer > 0f)
		{
			timer -= Time.unscaledDeltaTime;
			yield return null;
		}

		Destroy(gameObject);
	}

	void SaveSettings()
	{
		PlayerPrefs.SetFloat("MusicVolume", volumeMusic);
		PlayerPrefs.SetFloat("SoundVolume", volumeSound);
		PlayerPrefs.SetInt("MusicMute", muteMusic ? 1 : 0);
		PlayerPrefs.SetInt("SoundMute", muteSound ? 1 : 0);
	}

	void LoadSettings()
	{
		volumeMusic = PlayerPrefs.GetFloat("MusicVolume", 1f);
		volumeSound = PlayerPrefs.GetFloat("SoundVolume", 1f);
		muteMusic = PlayerPrefs.GetInt("MusicMute", 0) == 1;
		muteSound = PlayerPrefs.GetInt("SoundMute", 0) == 1;
	}
}
