// Stand-in for UnityEngine's audio: AudioSource and AudioClip, and the UnityEngine.Audio mixer, snapshot and group (values held, nothing heard).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		[SerializeField] private int m_Samples;
		[SerializeField] private int m_Channels = 1;
		[SerializeField] private int m_Frequency = 44100;

		private AudioClip() { }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.m_Samples = lengthSamples;
			clip.m_Channels = channels;
			clip.m_Frequency = frequency;
			return clip;
		}

		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
		public int samples { get { return m_Samples; } }
		public int channels { get { return m_Channels; } }
		public int frequency { get { return m_Frequency; } }
	}

	/// <summary>
	/// Plays nothing aloud. isPlaying is true from Play until Stop, until the object or component
	/// is switched off, or, for a source that does not loop, until its clip's length (at its pitch)
	/// has passed in unscaled time.
	/// </summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;
		[SerializeField] private float m_Volume = 1f;
		[SerializeField] private float m_Pitch = 1f;
		[SerializeField] private bool m_Loop;
		[SerializeField] private bool m_Mute;
		[SerializeField] private bool m_PlayOnAwake = true;
		[SerializeField] private float m_SpatialBlend;
		[SerializeField] private AudioMixerGroup m_OutputAudioMixerGroup;
		[NonSerialized] private bool m_Playing;
		[NonSerialized] private bool m_Paused;
		[NonSerialized] private float m_StartTime;
		[NonSerialized] private float m_PausedAt;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
		public AudioMixerGroup outputAudioMixerGroup { get { return m_OutputAudioMixerGroup; } set { m_OutputAudioMixerGroup = value; } }

		/// <summary>Seconds into the clip.</summary>
		public float time
		{
			get
			{
				if (!m_Playing && !m_Paused) return 0f;
				float elapsed = ((m_Paused ? m_PausedAt : Time.unscaledTime) - m_StartTime) * Math.Abs(m_Pitch);
				float len = m_Clip != null ? m_Clip.length : 0f;
				if (len <= 0f) return elapsed;
				return m_Loop ? elapsed % len : Math.Min(elapsed, len);
			}
		}

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused) return false;
				if (!isActiveAndEnabled) { m_Playing = false; return false; }
				if (!m_Loop && m_Clip != null && m_Clip.length > 0f && m_Pitch != 0f &&
					(Time.unscaledTime - m_StartTime) * Math.Abs(m_Pitch) >= m_Clip.length)
				{
					m_Playing = false;
					return false;
				}
				return true;
			}
		}

		public void Play()
		{
			if (!isActiveAndEnabled) return;
			m_Playing = true;
			m_Paused = false;
			m_StartTime = Time.unscaledTime;
		}

		/// <summary>
		/// The delay is ignored and the source starts at once in this stub, unlike Unity, which
		/// waits that many samples at 44.1 kHz before playing.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); m_StartTime += delay; }

		public void Stop() { m_Playing = false; m_Paused = false; }

		public void Pause()
		{
			if (!m_Playing || m_Paused) return;
			m_Paused = true;
			m_PausedAt = Time.unscaledTime;
		}

		public void UnPause()
		{
			if (!m_Paused) return;
			m_Paused = false;
			m_StartTime += Time.unscaledTime - m_PausedAt;
		}

		/// <summary>A one-shot plays over the source's own clip and does not change isPlaying.</summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}
}

namespace UnityEngine.Audio
{
	/// <summary>Holds the exposed parameters put in with SetFloat, and snapshots and groups by name.</summary>
	public class AudioMixer : Object
	{
		[NonSerialized] private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
		[NonSerialized] private readonly List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
		[NonSerialized] private readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

		public AudioMixer() { name = ""; }

		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		/// <summary>The snapshot last transitioned to.</summary>
		public AudioMixerSnapshot currentSnapshot { get; internal set; }

		/// <summary>
		/// Any name is stored and true is returned in this stub, unlike Unity, which returns false
		/// for a parameter the mixer does not expose.
		/// </summary>
		public bool SetFloat(string name, float value)
		{
			exposed[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) { return exposed.TryGetValue(name, out value); }

		public bool ClearFloat(string name) { return exposed.Remove(name); }

		/// <summary>The mixer's snapshot of that name, made the first time it is asked for.</summary>
		public AudioMixerSnapshot FindSnapshot(string name)
		{
			foreach (AudioMixerSnapshot s in snapshots)
				if (s.name == name) return s;
			// An unknown name gets a new snapshot here, unlike Unity, which returns null when the
			// mixer has no snapshot of that name.
			AudioMixerSnapshot snapshot = new AudioMixerSnapshot(this, name);
			snapshots.Add(snapshot);
			return snapshot;
		}

		/// <summary>Groups whose path contains subPath; the mixer always has its "Master" group.</summary>
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (groups.Count == 0) groups.Add(new AudioMixerGroup(this, "Master"));
			List<AudioMixerGroup> res = new List<AudioMixerGroup>();
			foreach (AudioMixerGroup g in groups)
				if (string.IsNullOrEmpty(subPath) || g.name.Contains(subPath)) res.Add(g);
			return res.ToArray();
		}

		public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
		{
			// Unity blends the snapshots by their weights over timeToReach; this stub makes the
			// heaviest one current at once (the first on a tie) and ignores the time.
			int best = -1;
			for (int i = 0; i < snapshots.Length && i < weights.Length; i++)
				if (best < 0 || weights[i] > weights[best]) best = i;
			if (best >= 0) currentSnapshot = snapshots[best];
		}
	}

	public class AudioMixerSnapshot : Object
	{
		internal AudioMixerSnapshot(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }

		public AudioMixer audioMixer { get; private set; }

		public void TransitionTo(float timeToReach)
		{
			if (audioMixer != null) audioMixer.currentSnapshot = this;
		}
	}

	public class AudioMixerGroup : Object
	{
		internal AudioMixerGroup(AudioMixer mixer, string name) { audioMixer = mixer; this.name = name; }

		public AudioMixer audioMixer { get; private set; }
	}
}
