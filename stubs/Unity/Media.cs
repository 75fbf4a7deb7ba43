// Stand-in for Unity's audio (AudioSource, AudioClip, UnityEngine.Audio mixer and snapshots), Animator, ParticleSystem,
// renderers and materials: they keep their state and play, draw or sound nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>A blank clip: no samples, so its length is 0 s.</summary>
	public sealed class AudioClip : Object
	{
		public float length { get { return 0f; } }
	}

	public sealed class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_audioClip;
		[SerializeField] bool m_Mute;

		public AudioClip clip { get { return m_audioClip; } set { m_audioClip = value; } }
		public bool mute { get { return m_Mute; } set { m_Mute = value; } }

		/// <summary>As Unity: a "One shot audio" object playing the clip, removed when the clip ends.</summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = go.AddComponent<AudioSource>();
			source.clip = clip;
			Object.Destroy(go, clip.length);
		}
	}

	public struct AnimatorStateInfo
	{
		internal float start, length;
		/// <summary>Whole loops and the fraction of the current one since the state began.</summary>
		public float normalizedTime { get { return length <= 0f ? 1f : (Time.time - start) / length; } }
	}

	/// <summary>No controller and no clips here: a trigger starts a state that lasts one second; parameters are kept.</summary>
	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		AnimatorStateInfo state = new AnimatorStateInfo { length = 1f };

		public void SetTrigger(string name) { state = new AnimatorStateInfo { start = Time.time, length = 1f }; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
	}

	public sealed class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Material : Object
	{
		[SerializeField] Texture m_MainTexture;
		public Texture mainTexture { get { return m_MainTexture; } set { m_MainTexture = value; } }
	}

	public class Renderer : Component
	{
		[SerializeField] Material[] m_Materials = { new Material() };
		bool instanced;

		/// <summary>As Unity's: this renderer's own copies of its materials, made on first use.</summary>
		public Material[] materials
		{
			get
			{
				if (!instanced) { m_Materials = m_Materials.Select(m => m == null ? null : Instantiate(m)).ToArray(); instanced = true; }
				return m_Materials;
			}
			set { m_Materials = value; instanced = true; }
		}
	}

	public class SkinnedMeshRenderer : Renderer { }

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		/// <summary>Stand-in: the snapshot that was last transitioned to.</summary>
		public AudioMixerSnapshot currentSnapshot { get; internal set; }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; set; }
		public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
	}
}
