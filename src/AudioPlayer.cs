using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AudioPlayer : MonoBehaviour
{
	public enum SoundGroup
	{
	}

	// NOTE: serialized in prefabs by number; add to the end.
	public enum SoundType
	{
		Music_GoodTimes,
		Music_RebelMeetsRebel,
		Button_Click,
		Window_Slide_In,
		Window_Slide_Out,
		Coin_Clink,
		Coin_Fall,
		Extra_Coin,
		Special_Coin_Appear,
		Special_Coin_Collect,
		Giant_Coin_Drop,
		Prize_Appear,
		Aww,
		coin_wall_up,
		coin_wall_down,
		pinata_up,
		pinata_down,
		pinata_hit,
		pinata_explode
	}

	public static AudioPlayer instance;

	public List<AudioPlayerClipCollectionData> _clipCollections = new List<AudioPlayerClipCollectionData>();

	// Sounds play round robin on this many sources, so a new sound cuts off the oldest one.
	const int SOUND_SOURCE_COUNT = 8;

	bool _soundEnabled = true;
	bool _musicEnabled = true;

	bool _disabledForAd;
	bool _soundEnabledBeforeAd;
	bool _musicEnabledBeforeAd;

	AudioSource[] _soundSources;
	int _nextSoundSource;

	AudioSource _musicSource;
	AudioPlayerClipCollectionData _music;
	float _musicVolume;
	AudioFadeController _musicFade = new AudioFadeController();

	void Awake()
	{
		instance = this;

		_soundSources = new AudioSource[SOUND_SOURCE_COUNT];
		for (int i = 0; i < SOUND_SOURCE_COUNT; i++)
		{
			_soundSources[i] = gameObject.AddComponent<AudioSource>();
		}
		_musicSource = gameObject.AddComponent<AudioSource>();
	}

	public void PlayRandomSound(float volume, SoundType type, float delay = 0f, float pitchOffset = 0f)
	{
		AudioPlayerClipCollectionData data = GetData(type);
		if (data != null)
			Play(data, data._clips[Random.Range(0, data._clips.Length)], volume, delay, 1f + pitchOffset, null, 0f);
	}

	// Music replaces the music that plays, fading in over fadeTime. Without a source of its own,
	// a sound plays on the player's next sound source.
	public void PlayFirstSound(float volume, SoundType type, float delay = 0f, AudioSource source = null, float pitch = 1f, float fadeTime = 0f)
	{
		AudioPlayerClipCollectionData data = GetData(type);
		if (data != null)
			Play(data, data._clips[0], volume, delay, pitch, source, fadeTime);
	}

	// Turns sounds or music on or off; music fades over fadeTime. Music chosen while it is off
	// starts when it is turned on.
	public void SetSoundStatus(float fadeTime, bool enabled, bool music)
	{
		if (!music)
		{
			_soundEnabled = enabled;
			if (!enabled)
			{
				foreach (AudioSource source in _soundSources)
					source.Stop();
			}
		}
		else if (enabled != _musicEnabled)
		{
			_musicEnabled = enabled;
			if (enabled)
			{
				if (_music != null)
					StartMusic(fadeTime, 0f);
			}
			else
			{
				FadeMusic(0f, fadeTime, true);
			}
		}
	}

	// Silences everything while an ad plays; ReEnableSoundAndMusic puts back the status from
	// before.
	public void DisableSoundAndMusic()
	{
		if (_disabledForAd)
			return;

		_disabledForAd = true;
		_soundEnabledBeforeAd = _soundEnabled;
		_musicEnabledBeforeAd = _musicEnabled;
		SetSoundStatus(0f, false, false);
		SetSoundStatus(0f, false, true);
	}

	public void ReEnableSoundAndMusic()
	{
		if (!_disabledForAd)
			return;

		_disabledForAd = false;
		SetSoundStatus(0f, _soundEnabledBeforeAd, false);
		SetSoundStatus(1f, _musicEnabledBeforeAd, true);
	}

	AudioPlayerClipCollectionData GetData(SoundType type)
	{
		foreach (AudioPlayerClipCollectionData data in _clipCollections)
		{
			if (data._type == type && data._clips != null && data._clips.Length > 0)
				return data;
		}
		return null;
	}

	void Play(AudioPlayerClipCollectionData data, AudioClip clip, float volume, float delay, float pitch, AudioSource source, float fadeTime)
	{
		if (data._music)
		{
			// The same music goes on playing rather than starting over.
			if (_music == data && _musicSource.clip == clip && _musicSource.isPlaying)
				return;

			_music = data;
			_musicVolume = volume * data._volume;
			_musicSource.clip = clip;
			_musicSource.pitch = pitch;
			if (_musicEnabled)
				StartMusic(fadeTime, delay);
			return;
		}

		if (!_soundEnabled)
			return;

		if (source == null)
		{
			source = _soundSources[_nextSoundSource];
			_nextSoundSource = (_nextSoundSource + 1) % _soundSources.Length;
		}
		source.clip = clip;
		source.volume = volume * data._volume;
		source.pitch = pitch;
		source.loop = data._looping;
		if (delay > 0f)
			source.PlayDelayed(delay);
		else
			source.Play();
	}

	void StartMusic(float fadeTime, float delay)
	{
		_musicSource.Stop();
		_musicSource.loop = _music._looping;
		_musicSource.volume = 0f;
		if (delay > 0f)
			_musicSource.PlayDelayed(delay);
		else
			_musicSource.Play();
		FadeMusic(_musicVolume, fadeTime, false);
	}

	// A new fade stops the one in progress.
	void FadeMusic(float to, float fadeTime, bool stopAtEnd)
	{
		_musicFade.fading = false;
		_musicFade = new AudioFadeController();
		if (fadeTime > 0f)
		{
			_musicFade.fading = true;
			StartCoroutine(FadeMusicCor(_musicFade, _musicSource.volume, to, fadeTime, stopAtEnd));
			return;
		}

		_musicSource.volume = to;
		if (stopAtEnd)
			_musicSource.Stop();
	}

	IEnumerator FadeMusicCor(AudioFadeController fade, float from, float to, float fadeTime, bool stopAtEnd)
	{
		for (float t = 0f; t < fadeTime; t += Time.deltaTime)
		{
			if (!fade.fading)
				yield break;
			_musicSource.volume = Mathf.Lerp(from, to, t / fadeTime);
			yield return null;
		}

		if (!fade.fading)
			yield break;
		fade.fading = false;
		_musicSource.volume = to;
		if (stopAtEnd)
			_musicSource.Stop();
	}
}
