/*
 * Serializable settings that file a set of audio clips under an AudioPlayer sound group and type,
 * with music and looping flags and a volume that defaults to 1.
 */
using System;
using UnityEngine;
[Serializable]
public class AudioPlayerClipCollectionData
{
	public AudioPlayer.SoundGroup _group;
	public AudioPlayer.SoundType _type;
	public AudioClip[] _clips;
	public bool _music;
	public bool _looping;
	/// <summary>
	/// The inspector limits volume to 0–1, and the constructor leaves it at 1 and leaves looping
	/// off.
	/// </summary>
	[Range(0f, 1f)]
	public float _volume = 1f;
	public AudioPlayerClipCollectionData(AudioPlayer.SoundGroup soundGroup, AudioPlayer.SoundType soundType, bool music, AudioClip[] clips)
	{
		this._group = soundGroup;
		this._type = soundType;
		this._music = music;
		this._clips = clips;
	}
}
