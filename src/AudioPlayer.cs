/*
 * Plays an AudioSource with settings from an AudioReferer. Each override flag picks between the
 * referer's value and the value the source had in Awake. Play and Stop either act at once or run a
 * fade-in or fade-out coroutine, and m_fadeCo tracks the running fade so a new one can stop it
 * first. With pauseOnDisable set, stopping pauses instead, and the next Play resumes from the kept
 * position without reapplying settings.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Grammarian
{
	public class AudioPlayer : MonoBehaviour
	{

		public AudioSource audioSource;
		public AudioReferer audio;

		[Header("Override Control")]
		public bool overrideClip = true;
		public bool overrideMixer = true;
		public bool overrideVolume = true;
		public bool overridePitch = true;
		public bool overridePanStereo = true;
		public bool overrideDelay = true;

		public float delay;
		public float fadeIn;
		public float fadeOut;

		public bool pauseOnDisable;

		/// <summary>
		/// Values the source had in Awake, used wherever an override flag is off.
		/// </summary>
		private AudioClip m_origClip;
		private AudioMixerGroup m_origMixer;
		private float m_origVolume = 1f;
		private float m_origPitch = 1f;
		private float m_origPanStereo;

		private Coroutine m_fadeCo;
		/// <summary>
		/// Volume set by the last InitAudio, which is the level a fade-in climbs to.
		/// </summary>
		private float m_initVolume;

		private System.Collections.IEnumerator IE_FadeIn()
		{
		    float delay = (overrideDelay && audio ? audio.Delay : this.delay);

		    // A paused source keeps its position, which tells it apart from a stopped one.
		    if (pauseOnDisable && audioSource.time > 0f)
		    {
		        AudioVolume = 0f;
		        yield return new WaitForSeconds(delay);
		        
		        audioSource.UnPause();
		    }
		    else
		    {
		        // re/start
		        InitAudio();
		        AudioVolume = 0f;
		        audioSource.PlayDelayed(delay);

                yield return new WaitForSeconds(delay);
		    }

		    // With a target of 0.8 and fadeIn 2, the volume rises 0.4 per second and reaches the
		    // target about 2 s after the delay.
		    float speed = m_initVolume / fadeIn;
			float volume = AudioVolume = 0f;
			while (volume < m_initVolume)
			{
			    yield return m_wff;

				volume += speed * Time.deltaTime;
				AudioVolume = volume;
			}
			// The last step can overshoot, so the exact target is set at the end.
			AudioVolume = m_initVolume;
		}

		private System.Collections.IEnumerator IE_FadeOut()
		{
			// The speed comes from the full target volume, or the current one before any Play.
			// Starting from 0.4 with a target of 0.8 and fadeOut 2, the fade ends after about 1 s.
			float speed = Mathf.Max(m_initVolume, AudioVolume) / fadeOut;
			float volume = AudioVolume;
			while (volume > 0f)
			{
			    yield return m_wff;

				volume -= speed * Time.deltaTime;
				AudioVolume = volume;
			}
			AudioVolume = 0f;

			StopOrPause();
		}


		private float AudioVolume
		{
			// Without a source, reads fall back to the recorded volume and writes are ignored.
			get { return audioSource ? audioSource.volume : m_origVolume; }
			set { if (audioSource) { audioSource.volume = value; } }
		}
		
		public void Play()
		{
			if (audioSource)
			{
				// Halting first makes Play restart a playing clip from the start, or resume it
				// from its position when pauseOnDisable is set.
				StopOrPause();

				// A running fade ends first, so a fade-out cannot stop the new playback.
				if (m_fadeCo != null)
				{
					StopCoroutine(m_fadeCo);
				}
				if (fadeIn > 0f)
				{
					m_fadeCo = StartCoroutine(IE_FadeIn());
				}
				else
				{
				    PlayOrUnpause();
				}
			}
		}

		public void Stop()
		{
			if (audioSource)
			{
				if (fadeOut > 0f)
				{
					// Coroutines cannot start on an inactive object, so the fade-out only begins
					// while it is active in the hierarchy.
					if (gameObject.activeInHierarchy)
					{
						if (m_fadeCo != null)
						{
							StopCoroutine(m_fadeCo);
						}
						m_fadeCo = StartCoroutine(IE_FadeOut());
					}
				}
				else
				{
					StopOrPause();
				}
			}
		}


		private void InitAudio()
		{
			if (audio)
			{
				audioSource.clip = (overrideClip ? audio.Clip : m_origClip);
				audioSource.outputAudioMixerGroup = (overrideMixer ? audio.Output : m_origMixer);
				audioSource.volume = (overrideVolume ? audio.Volume : m_origVolume);
				audioSource.pitch = (overridePitch ? audio.Pitch : m_origPitch);
				audioSource.panStereo = (overridePanStereo ? audio.StereoPan : m_origPanStereo);
			}
			else
			{
				audioSource.clip = (overrideClip ? null : m_origClip);
				audioSource.outputAudioMixerGroup = (overrideMixer ? null : m_origMixer);
				audioSource.volume = (overrideVolume ? 1f : m_origVolume);
				audioSource.pitch = (overridePitch ? 1f : m_origPitch);
				audioSource.panStereo = (overridePanStereo ? 0f : m_origPanStereo);
			}

			// Recorded after the flags are applied, so a fade-in targets the chosen volume rather
			// than the source's earlier one.
			m_initVolume = audioSource.volume;
		}

		private void PlayOrUnpause()
		{
			// A paused source keeps its settings, so resuming skips InitAudio.
			if (pauseOnDisable && audioSource.time > 0f)
			{
				audioSource.UnPause();
				return;
			}
			
			InitAudio();
			audioSource.PlayDelayed((overrideDelay && audio ? audio.Delay : this.delay));
		}

		private void StopOrPause()
		{
			if (audioSource)
			{
				if (pauseOnDisable)
				{
					audioSource.Pause();
				}
				else
				{
					audioSource.Stop();
				}
			}
		}

		private void Awake()
		{
			if (!audioSource)
			{
				// Adding a source here lets the original values below be recorded even when none
				// was assigned.
				audioSource = gameObject.AddComponent<AudioSource>();
			}
			m_origClip = audioSource.clip;
			m_origMixer = audioSource.outputAudioMixerGroup;
			m_origVolume = audioSource.volume;
			m_origPitch = audioSource.pitch;
			m_origPanStereo = audioSource.panStereo;
		}

		/// <summary>
		/// One instance is reused by both fade loops to wait one frame per step.
		/// </summary>
		private WaitForEndOfFrame m_wff = new WaitForEndOfFrame();
	}
}
