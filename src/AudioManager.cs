/*
 * Drives three exposed AudioMixer parameters, master, music and effects, from slider values on a
 * single persistent AudioManager. The setters turn a slider value into decibels and the getters
 * turn the mixer's decibels back, on every access. On enable it waits for the end of the frame,
 * then loads saved values from AudioSettings into the mixer. Save copies the mixer's current
 * values back and persists them.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Grammarian
{
	public class AudioManager : PersistentObject<AudioManager>
	{
		public AudioMixer audioMixer;

		public const string MASTER_ID = "MasterVolume";
		public const string MUSIC_ID = "MusicVolume";
		public const string SFX_ID = "SfxVolume";

		private const float M_MIN_VOL = -80f;
		private const float M_MAX_VOL = 0f;

		public float MasterVolume
		{
			get
			{
				float volume = 0f;
				audioMixer.GetFloat(MASTER_ID, out volume);
				return ToSliderValueLog(volume);
			}
			set
			{
				audioMixer.SetFloat(MASTER_ID, ToVolumeLog(value));
			}
		}
		public float MusicVolume
		{
			get
			{
				float volume = 0f;
				audioMixer.GetFloat(MUSIC_ID, out volume);
				return ToSliderValueLog(volume);
			}
			set
			{
				audioMixer.SetFloat(MUSIC_ID, ToVolumeLog(value));
			}
		}
		public float SFXVolume
		{
			get
			{
				float volume = 0f;
				audioMixer.GetFloat(SFX_ID, out volume);
				return ToSliderValueLog(volume);
			}
			set
			{
				audioMixer.SetFloat(SFX_ID, ToVolumeLog(value));
			}
		}

		private Coroutine m_loadCoroutine;
		
		protected override void OnEnable()
		{
			base.OnEnable();

			// Re-enabling restarts the delayed load instead of running two at once.
			if (m_loadCoroutine != null)
			{
				StopCoroutine(m_loadCoroutine);
			}
			m_loadCoroutine = StartCoroutine(IE_Load());
		}

		private void OnDestroy()
		{
			if (m_loadCoroutine != null)
			{
				StopCoroutine(m_loadCoroutine);
			}
		}

		private System.Collections.IEnumerator IE_Load()
		{
			yield return new WaitForEndOfFrame();
			Load();
		}

		public void Load()
		{
			AudioSettings.Instance.Load();

			MasterVolume = AudioSettings.Instance.data.masterVolume;
			MusicVolume = AudioSettings.Instance.data.musicVolume;
			SFXVolume = AudioSettings.Instance.data.sfxVolume;
		}

		public void Save()
		{
			AudioSettings.Instance.data.masterVolume = MasterVolume;
			AudioSettings.Instance.data.musicVolume = MusicVolume;
			AudioSettings.Instance.data.sfxVolume = SFXVolume;

			AudioSettings.Instance.Save();
		}

		/// <summary>
		/// Linear mapping: 0 gives -80 dB, 0.5 gives -40 dB and 1 gives 0 dB.
		/// </summary>
		private float ToVolume(float sliderValue)
		{
		  return M_MIN_VOL + sliderValue * (M_MAX_VOL - M_MIN_VOL);
		}

		private float ToSliderValue(float volume)
		{
		  return (volume - M_MIN_VOL) / (M_MAX_VOL - M_MIN_VOL);
		}
		
		/// <summary>
		/// Slider 1 gives 0 dB and 0.1 gives -80 dB, while slider 0 gives negative infinity from
		/// Log10.
		/// </summary>
		private float ToVolumeLog(float sliderValue)
		{
		  return Mathf.Log10(sliderValue) * (M_MAX_VOL - M_MIN_VOL);
		}

		private float ToSliderValueLog(float volume)
		{
		  // Inverse of ToVolumeLog: -80 dB reads back as 0.1 and 0 dB as 1.
		  return Mathf.Pow(10f, volume / (M_MAX_VOL - M_MIN_VOL));
		}
	}
}
