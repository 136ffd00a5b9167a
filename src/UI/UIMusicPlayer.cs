/*
 * Music player panel that shows the current track and forwards play, pause, next and previous to
 * the MusicManager. Track changes arrive through onPlayingMusic, while the beat particles follow
 * isPlaying by polling each frame. Show and Close pause and restore the active TimeManager through
 * the shared m_timeState, so they are meant to be called in pairs.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using Grammarian.Gameplay;

namespace Grammarian.UI {
  public class UIMusicPlayer : MonoBehaviour {

    public TMP_Text trackNumber;
    public TMP_Text trackTitle;
    public Image image;
    public List<ParticleSystem> beats;

    private MusicManager m_musicManager;
    private bool m_playingBeats = false;
    private bool m_timeState = false;

    private void Awake()
    {
      if (m_musicManager == null) {
        // Awake subscribes UpdateUI, so it needs an active PlayerManager with a MusicManager on
        // the same object.
        m_musicManager = PlayerManager.GetActiveObject().GetComponent<MusicManager>();
      }
      m_musicManager.onPlayingMusic.AddListener(UpdateUI);
    }

    private void OnEnable() {
      if (m_musicManager != null) {
        // Reapplies the last known beat state when the panel is shown again.
        SetBeats(m_playingBeats);
      }
    }

    public void Show() {
      if (m_musicManager == null) {
        // Falls back to any MusicManager in the scene when none is cached.
        m_musicManager = FindObjectOfType<MusicManager>();
      }
      UpdateUI(m_musicManager.CurrentTrack);
      SetTime(false);
      gameObject.SetActive(true);
    }

    public void Close() {
      SetTime(true);
      gameObject.SetActive(false);
    }

    private void UpdateUI(MusicAssets.Source track) {
      try
      {
        // CurrentTrackIndex is zero-based, so index 0 shows "Track 1"; any error here is logged
        // rather than thrown.
        trackNumber.text = $"Track {m_musicManager.CurrentTrackIndex + 1}";
        trackTitle.text = $"{track.title} - {track.artist}";
        image.sprite = track.image;  
      }
      catch (System.Exception e) {
        Debug.LogError(e);
      }    
    }

    private void Update() {
      if (m_musicManager == null) { return; }
      UpdateBeats();
    }

    private void UpdateBeats() {
      // Particles are started or stopped only when isPlaying changes, not on every frame.
      if (m_playingBeats != m_musicManager.isPlaying) {
        m_playingBeats = m_musicManager.isPlaying;
        SetBeats(m_playingBeats);
      }
    }

    public void Play() {
      if (m_musicManager == null) { return; }
      m_musicManager.Unpause();
    }

    public void Pause() {
      if (m_musicManager == null) { return; }
      m_musicManager.Pause();
    }

    public void Next() {
      if (m_musicManager == null) { return; }
      m_musicManager.PlayNext();
    }

    public void Previous() {
      if (m_musicManager == null) { return; }
      m_musicManager.PlayPrevious();
    }

    private void SetBeats(bool isEnable) {
      if (isEnable) {
        foreach (var beat in beats) {
          beat.Play();
        }
      }
      else {
        foreach (var beat in beats) {
          beat.Stop();
        }
      }
    }

    private void SetTime(bool enable) {
      var timeManager = TimeManager.GetActiveObject();
      if (timeManager != null) {
        if (!enable) {
          m_timeState = timeManager.enabled;
          timeManager.enabled = false;
        }
        else {
          timeManager.enabled = m_timeState;
        }
      }
    }
    
  }
}
