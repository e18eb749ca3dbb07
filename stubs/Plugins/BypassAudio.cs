/*
 * Stand-in for the Android audio bypass plugin (a device's audio, not rebuilt): sounds are
 * numbered as they load, and playing one only logs it. The board uses it on Android only.
 */
using System.Collections.Generic;
using UnityEngine;

public class BypassAudioManager : MonoBehaviour { }

public class BypassAudioSource : MonoBehaviour
{
	public BypassAudioManager m_bypassAudioManager;
	public float m_volume = 1f;

	readonly List<string> sounds = new List<string>();

	public int Load(string file)
	{
		sounds.Add(file);
		return sounds.Count - 1;
	}

	public void Play(int soundId) => Debug.Log("Bypass audio: " + sounds[soundId] + " at " + m_volume);
}
