/*
 * Plays one AudioReferer clip through a pooled AudioSource object and returns that object to the
 * pool when done. A hidden template object is built and pooled on first use. GetFromPool spawns a
 * copy and assigns its Audio, then Play applies the clip settings and starts a countdown that
 * Update runs down to Clear. Clear resets the source, recycles the object and fires OnDone once.
 */
using UnityEngine;
using UInput = UnityEngine.Input;
using Enumerable = System.Linq.Enumerable;
using System.Linq;
using UnityEngine.Audio;

namespace Grammarian
{
	public class AudioControl : MonoBehaviour
	{
		private static AudioControl m_audioControl;
		private static AudioControl BaseAudioControl
		{
			get
			{
				if (!m_audioControl)
				{
					AudioSource source = new GameObject("Audio") { hideFlags = HideFlags.NotEditable }.AddComponent<AudioSource>();
					source.playOnAwake = false;
					source.spatialBlend = 0f;

					m_audioControl = source.gameObject.AddComponent<AudioControl>();
					m_audioControl.m_source = source;

					ObjectPool.CreatePool(m_audioControl, 3); // initial count
				}

				return m_audioControl;
			}
		}
		public static AudioControl GetFromPool(AudioReferer audio)
		{
			AudioControl control = BaseAudioControl.Spawn();
			control.Audio = audio;
			return control;
		}

		public event System.Action<AudioControl> OnDone;
		public AudioReferer Audio { get; set; }
		
		[SerializeField, HideInInspector]
		private AudioSource m_source;
		/// <summary>
		/// Seconds left before Update recycles the object; Play sets it, and it only counts down
		/// while m_isPlaying is set.
		/// </summary>
		private float m_recycleDuration;
		private bool m_isPersistent; // stays on scene change
		private bool m_isPlaying;
		
		/// <summary>
		/// A recycled instance that is not persistent is invalid, so Play and Stop do nothing on
		/// it.
		/// </summary>
		public bool IsValid { get { return m_isPersistent || ObjectPool.IsSpawned(gameObject); } }
		public bool IsPersistent { get { return m_isPersistent; } }
		public AudioSource AudioSource	{ get { return m_source; } }
		
		public void Play(float delay)
		{
			if (IsValid)
			{
				if (Audio && Audio.Clip)
				{
					if (m_source.loop)
					{
						m_recycleDuration = float.PositiveInfinity; // infinity
					}
					else
					{
						// A 0.5 s delay and a 2 s clip give 3.5 s, so the clip finishes before
						// recycling, while infinity keeps a loop alive until Stop.
						m_recycleDuration = Mathf.Abs(delay) + Audio.Clip.length + 1f; // small window around end
					}

					// bank
					SetAudioSourceProperties(Audio);

					// play
					m_source.PlayDelayed(delay);
					m_isPlaying = true;
				}
				else
				{
					// With no clip there is nothing to play, so the object goes straight back to
					// the pool.
					Clear();
				}
			}
		}

		public void Stop()
		{
			if (IsValid)
			{
				Clear();
			}
		}

		public void SetPersistent()
		{
			m_isPersistent = true;
			DontDestroyOnLoad(gameObject);
		}

		private void SetAudioSourceProperties(AudioReferer audio)
		{
			if (audio)
			{
				m_source.clip = audio.Clip;
				m_source.outputAudioMixerGroup = audio.Output;
				m_source.volume = audio.Volume;
				m_source.pitch = audio.Pitch;
				m_source.panStereo = audio.StereoPan;
			}
			else
			{
				m_source.clip = null;
				m_source.outputAudioMixerGroup = null;
				m_source.volume = 1f;
				m_source.pitch = 1f;
				m_source.panStereo = 0f;
			}
		}

		private void Clear()
		{
			// retain
			m_source.Stop();
			m_source.loop = false;
			m_source.spatialBlend = 0f;
			m_source.playOnAwake = false;

			// clear
			SetAudioSourceProperties(null);
			Audio = null;

			m_recycleDuration = 0f;
			m_isPlaying = false;
			// Persistence is reset so a reused instance starts out as an ordinary pooled one.
			m_isPersistent = false;

			ObjectPool.Recycle(gameObject);

			if (OnDone != null)
			{
				OnDone(this);
				// Subscribers are dropped after one call so a later reuse of this object does not
				// notify them again.
				OnDone = null;
			}
		}

		private void Update()
		{
			if (m_isPlaying)
			{
				m_recycleDuration -= Time.deltaTime;
				if (m_recycleDuration <= 0f)
				{
					Clear();
				}
			}
		}

		private void OnDestroy()
		{
			if (OnDone != null)
			{
			    OnDone(this);
			    OnDone = null;
			}
		}
	}
}
