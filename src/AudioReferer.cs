/*
 * Wraps an audio clip and its playback settings as a reusable asset that plays itself through
 * pooled AudioControl instances. The Play and PersistentPlay families go through PrepareControl or
 * PreparePersistentControl, which keep one tracked control in m_audioControl. Each then sets the
 * loop flag and calls Play with either the configured delay or a given one. The tracked control is
 * cleared when its OnDone event fires, so Stop reaches only the most recent tracked playback. The
 * PlayAsChildOf variants take a separate pooled control that is never tracked.
 */
using UnityEngine;
using UnityEngine.Audio;

using FightersAPI;

namespace Grammarian {
    [CreateAssetMenu(fileName = "AudioReferer", menuName = "Grammarian/AudioReferer")]
    public class AudioReferer : ScriptableObject {

        [SerializeField] private AudioClip      m_clip;
        [SerializeField] private AudioMixerGroup m_output;

        [SerializeField, Range(0f,1f)] private float m_volume = 1f;
        [SerializeField, Range(-3,3)]  private float m_pitch  = 1;
        [SerializeField, Range(-1f,1f)] private float m_stereoPan;
        [SerializeField] private float m_delay;

        /// <summary>
        /// Runtime-only reference to the control this asset last started; it is not serialized
        /// because it is private and has no SerializeField.
        /// </summary>
        private AudioControl m_audioControl;

        public AudioClip        Clip        => m_clip;
        public AudioMixerGroup  Output      => m_output;
        public float            Volume      => m_volume;
        public float            Pitch       => m_pitch;
        public float            StereoPan   => m_stereoPan; 
        public float            Delay       => m_delay; 
        public AudioControl     Control     => m_audioControl;

        public void Play() {
            PlayDelayed(m_delay);
        }

        public void PlayLooped() {
            PlayLoopDelayed(m_delay);
        }

        public void PlayDelayed(float delay) {
            PrepareControl();
            m_audioControl.AudioSource.loop = false;
            m_audioControl.Play(delay);
        }

        public void PlayLoopDelayed(float delay) {
            PrepareControl();
            m_audioControl.AudioSource.loop = true;
            m_audioControl.Play(delay);
        }

        public void PersistentPlay() {
            PersistentPlayDelayed(m_delay);
        }
        
        public void PersistentPlayLooped() {
            PersistentPlayLoopDelayed(m_delay);
        }
        
        public void PersistentPlayDelayed(float delay) {
            PreparePersistentControl();
            m_audioControl.AudioSource.loop = false;
            m_audioControl.Play(delay);
        }

        public void PersistentPlayLoopDelayed(float delay) {
            PreparePersistentControl();
            m_audioControl.AudioSource.loop = true;
            m_audioControl.Play(delay);
        }

        /// <summary>
        /// Attaches the pooled control under parent with a reset local transform so the sound
        /// follows that object; the control is not stored, so Stop does not affect it.
        /// </summary>
        public void PlayAsChildOf(Transform parent) {
            AudioControl audio = AudioControl.GetFromPool(this);
            Transform audioTransform = audio.transform;
            audioTransform.SetParent(parent);
            audioTransform.localPosition = Vector3.zero;
            audioTransform.localRotation = Quaternion.identity;
            audioTransform.localScale = Vector3.one;
            
            audio.AudioSource.loop = false;
            audio.Play(m_delay);
        }

        public void PlayAsChildOf3D(Transform parent)
        {
            AudioControl audio = AudioControl.GetFromPool(this);
            Transform audioTransform = audio.transform;
            audioTransform.SetParent(parent);
            audioTransform.localPosition = Vector3.zero;
            audioTransform.localRotation = Quaternion.identity;
            audioTransform.localScale = Vector3.one;

            audio.AudioSource.loop = false;
            // Same as PlayAsChildOf, but forces fully 3D spatial blending so the position relative
            // to the listener shapes the sound.
            audio.AudioSource.spatialBlend = 1f;
            audio.Play(m_delay);
        }

        public void Stop() {
            if(m_audioControl) m_audioControl.Stop();
        }

        void PrepareControl() {
            // A missing or no-longer-valid control is replaced from the pool, and a persistent one
            // is stopped and replaced, so ordinary plays never reuse a control that was marked
            // persistent.
            if (m_audioControl == null || !m_audioControl.IsValid) {
                m_audioControl = AudioControl.GetFromPool(this);
                m_audioControl.OnDone += Audio_OnDone;
            } else {
                if (m_audioControl.IsPersistent) {
                    m_audioControl.Stop();
                    m_audioControl = AudioControl.GetFromPool(this);
                    m_audioControl.OnDone += Audio_OnDone;
                }
            }
        }

        void PreparePersistentControl() {
            // Unlike PrepareControl, this keeps a valid non-persistent control and promotes it to
            // persistent instead of replacing it.
            if (m_audioControl == null || !m_audioControl.IsValid) {
                m_audioControl = AudioControl.GetFromPool(this);
                m_audioControl.OnDone += Audio_OnDone;
            }
	        if (!m_audioControl.IsPersistent) {
	            m_audioControl.SetPersistent();
	        }
        }

        void Audio_OnDone(AudioControl control){
	        // Drops the reference once playback ends, so the next play fetches a fresh control
	        // instead of reusing a finished one.
	        m_audioControl = null;
        }
    }
}
