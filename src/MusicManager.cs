/*
 * Plays unlocked music tracks one after another, rotating through audioSources so each new track
 * starts on the next source. Play stops the running coroutine and every source. IE_Play then loads
 * the track from Resources, fades it in, waits out its length and calls PlayNext, which keeps the
 * playlist cycling. The playlist comes from the savegame's unlocked titles, and UpdateTracks
 * rebuilds it while keeping the current title selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Grammarian {
	public class MusicManager : MonoBehaviour {
		public class MusicEvent : UnityEvent<MusicAssets.Source> {

		}

		public MusicEvent           onPlayingMusic = new MusicEvent();

		public MusicAssets          assets;
		public float		        fadeDuration;
		public int                  activeSource;
		public bool                 isPlaying;
		public bool                 playOnStart;

		public List<AudioSource>    audioSources;

		Coroutine                   m_playCoroutine;

        List<MusicAssets.Source> m_tracks;
        int m_currentTrack;

        public AudioSource ActiveSource => audioSources[activeSource];
        public MusicAssets.Source CurrentTrack => m_tracks[m_currentTrack];
        public int CurrentTrackIndex => m_currentTrack;

        void Start()
        {
            UpdateTracks();
            // Play advances activeSource before starting, so with two sources the first track
            // plays on source 1.
            activeSource = 0;

            if (playOnStart)
            {
                PlayRandom();
            }
        }

        /// <summary>
        /// Needs m_tracks from UpdateTracks, which Start runs first.
        /// </summary>
        public void PlayRandom()
        {
            if (m_tracks.Count > 0) {
                m_currentTrack = UnityEngine.Random.Range(0, m_tracks.Count);
                Play(CurrentTrack);
            }
        }

        public void PlayPrevious()
        {
            if (m_tracks == null || m_tracks.Count <= 0){
                return;
            }

            // Wraps around: from index 0 it moves to the last track.
            m_currentTrack = m_currentTrack <= 0 ? m_tracks.Count - 1 : m_currentTrack - 1;
            Play(CurrentTrack);
        }

        public void PlayNext()
        {
            if (m_tracks == null || m_tracks.Count <= 0) {
                return;
            }

            // Wraps from the last track back to index 0.
            m_currentTrack = m_currentTrack >= m_tracks.Count - 1 ? 0 : m_currentTrack + 1;
            Play(CurrentTrack);
        }

        public void Play(MusicAssets.Source source)
        {
            isPlaying = true;
            if (m_playCoroutine != null){
                StopCoroutine(m_playCoroutine);
                // The clip on the still-active source belongs to the interrupted track, so it is
                // released before the sources are silenced.
                Resources.UnloadAsset(audioSources[activeSource].clip);
            }
            // All sources are set to volume 0 so the fade-in in IE_Play starts from silence.
            foreach(var oldSource in audioSources){
                oldSource.volume = 0;
                oldSource.Stop();
            }

            activeSource = (activeSource + 1) % audioSources.Count;

            m_playCoroutine = StartCoroutine(IE_Play(activeSource));
        }

        public void Unpause()
        {
            isPlaying = true;
            audioSources[activeSource].UnPause();
        }

        public void Pause()
        {
            isPlaying = false;
            audioSources[activeSource].Pause();
        }

        IEnumerator IE_Play(int index){
            AudioSource currentSource = audioSources[index];
            AudioClip track = Resources.Load<AudioClip>(CurrentTrack.resourcePath);
            WaitForEndOfFrame frameWaiter = new WaitForEndOfFrame();
            // The wait after the fade ends fadeDuration early but lasts at least 1 second; for
            // example, a 120 s track with a 2 s fade waits 118 s.
            float musicDuration = Mathf.Max(1f, track.length - fadeDuration);

            currentSource.clip = track;
            currentSource.Play();
            if (onPlayingMusic != null){
                onPlayingMusic.Invoke(CurrentTrack);
            }

            // The volume rises by deltaTime/fadeDuration each frame, so the fade takes about
            // fadeDuration seconds.
            while (currentSource.volume < 1f){
                yield return frameWaiter;
                currentSource.volume = Mathf.Clamp01(currentSource.volume + Time.deltaTime/fadeDuration);
            }
            currentSource.volume = 1f;

            float t = 0;
            // Time advances only while isPlaying is true, so Pause extends the wait and the next
            // track starts correspondingly later.
            while (t < musicDuration) {
                yield return frameWaiter;
                if (isPlaying) {
                    t += Time.deltaTime;
                }
            }

            PlayNext();
        }

        public void UpdateTracks() {
            // Remembers the current title so its index can be found again after the unlocked list
            // changes size or order.
            string currentTitle = m_tracks != null && m_tracks.Count > 0 ? CurrentTrack.title : "";

            m_tracks = GetUnlockedTracks();

            if (!string.IsNullOrEmpty(currentTitle)){
                m_currentTrack = m_tracks.FindIndex(x => x.title == currentTitle);
            }
        }

        List<MusicAssets.Source> GetUnlockedTracks(){
            var unlockedTitles = SavegameManager.Instance.GetUnlockedMusicTitles();
            // Keeps the order of assets.sources, filtered to the titles the save reports as
            // unlocked.
            return assets.sources.FindAll(x => unlockedTitles.Contains(x.title));
        }
	}
}
