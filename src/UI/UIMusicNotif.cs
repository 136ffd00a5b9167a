/*
 * Pops up the title and artist of each track the MusicManager starts, then hides after delay
 * seconds or when clicked. Initialize must run first: it subscribes Show and fetches the
 * DOTweenAnimation, which is kept alive so its Show and Hide ids can be restarted. OnDestroy
 * unsubscribes. The static IsAllowed flag, set from outside, blocks new popups and hides an open
 * one.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Grammarian.UI
{
  public class UIMusicNotif : MonoBehaviour, IPointerClickHandler
  {
    public TMP_Text titleText;
    public float delay = 5f;

    private MusicManager m_manager;
    private bool m_playing = false;
    private bool m_skipped = false;
    private DOTweenAnimation m_animation;
    private Coroutine m_coroutine;
    public static bool IsAllowed { get; set; } = true;

    private void OnDestroy() {
      if (m_manager != null) {
        m_manager.onPlayingMusic.RemoveListener(Show);  
      }
    }

    private void OnDisable() {
      m_playing = false;
    }

    public void Initialize(MusicManager musicManager) {
      m_manager = musicManager;
      m_manager.onPlayingMusic.AddListener(Show);
      m_skipped = false;
      m_animation = GetComponent<DOTweenAnimation>();
      m_animation.autoKill = false;
    }

    private void Show(MusicAssets.Source track) {
      if (!IsAllowed) { return; }

      m_skipped = false;
      titleText.text = $"{track.title} - {track.artist}";
      gameObject.SetActive(true);

      // While a popup is running, a new track only swaps the title and the timer is not restarted;
      // m_playing is cleared only when the object is disabled.
      if (!m_playing) {
        m_playing = true;
        if (m_coroutine != null) {
          StopCoroutine(m_coroutine);
        }
        m_coroutine = StartCoroutine(ie_show());  
      }
    }

    private void Update()
    {
      if (!IsAllowed)
      {
        gameObject.SetActive(false);
      }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      if (!m_skipped) {
        m_skipped = true;
        Skip();
      }
    }

    private void Skip() {
      m_skipped = true;
      StopCoroutine(m_coroutine);
      m_animation.DORestartById("Hide");
    }

    private IEnumerator ie_show() {
      m_animation.DORestartById("Show");
      yield return new WaitForSeconds(delay);
      m_skipped = true;
      m_animation.DORestartById("Hide");
    }

  }
}
