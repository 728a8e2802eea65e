// Stand-in for the audio toolkit's AudioController with its AudioCategory, AudioItem and AudioSubItem: plays the scene's items
// as AudioObjects that last their clip's length (no sound), one music track at a time.
using System;
using UnityEngine;

public class AudioController : MonoBehaviour
{
	public static AudioController Instance { get; private set; }

	public AudioCategory[] AudioCategories = new AudioCategory[0];

	static AudioObject sMusic;

	void Awake() { Instance = this; }

	public AudioCategory _GetCategory(string name)
	{
		foreach (AudioCategory category in AudioCategories)
			if (category.Name == name) return category;
		return null;
	}

	public static AudioItem GetAudioItem(string audioID)
	{
		if (Instance == null) return null;
		foreach (AudioCategory c in Instance.AudioCategories)
			foreach (AudioItem item in c.AudioItems)
				if (item.Name == audioID) return item;
		return null;
	}

	public static AudioObject Play(string audioID) { return Play(audioID, null); }

	/// Plays the item at (and attached to) parent; an unknown item plays nothing and gives null.
	public static AudioObject Play(string audioID, Transform parent)
	{
		AudioItem item = GetAudioItem(audioID);
		if (item == null)
		{
			Debug.LogWarning("Audio item not found: " + audioID);
			return null;
		}
		GameObject go = new GameObject(item.Name);
		if (parent != null)
		{
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
		}
		AudioObject audioObject = go.AddComponent<AudioObject>();
		audioObject.audioID = audioID;
		AudioClip clip = item.subItems.Length > 0 ? item.subItems[0].Clip : null;
		audioObject.StartPlaying(clip != null ? clip.length : 0f);
		return audioObject;
	}

	/// Stops the current music and plays audioID as the music.
	public static AudioObject PlayMusic(string audioID)
	{
		StopMusic(0f);
		sMusic = Play(audioID);
		return sMusic;
	}

	public static bool IsPlaying(string audioID)
	{
		foreach (AudioObject audioObject in FindObjectsOfType<AudioObject>())
			if (audioObject.audioID == audioID && audioObject.IsPlaying()) return true;
		return false;
	}

	public static bool IsMusicPaused() { return sMusic != null && sMusic.IsPaused; }

	// Fade times are not simulated: pause, unpause and stop take effect at once.
	public static void PauseMusic(float fadeOut) { if (sMusic != null) sMusic.Pause(); }

	public static void UnpauseMusic(float fadeIn) { if (sMusic != null) sMusic.Unpause(); }

	/// Returns whether there was music to stop.
	public static bool StopMusic(float fadeOut)
	{
		if (sMusic == null) return false;
		sMusic.Stop();
		sMusic = null;
		return true;
	}
}

[Serializable]
public class AudioCategory
{
	public string Name = "";
	public float Volume = 1f;
	public AudioItem[] AudioItems = new AudioItem[0];
}

[Serializable]
public class AudioItem
{
	public string Name = "";
	public AudioSubItem[] subItems = new AudioSubItem[0];
}

[Serializable]
public class AudioSubItem
{
	public AudioClip Clip;
}
