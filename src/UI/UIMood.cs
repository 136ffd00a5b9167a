/*
 * Fills the mood bar each frame with the active PlayerManager's mood as a fraction of
 * MoodSettings.MAX; if no PlayerManager was found at Awake, the bar never updates.
 */
using UnityEngine;
using UnityEngine.UI;
using Grammarian.Gameplay;

namespace Grammarian.UI {
  public class UIMood : MonoBehaviour {
    public Image moodBar;

    private PlayerManager m_manager;

    private void Awake() {
      m_manager = PlayerManager.GetActiveObject();
    }

    private void Update() {
      if (m_manager == null) { return; }
      Repaint();
    }

    public void Repaint() {
      moodBar.fillAmount = m_manager.mood / GameplaySettings.MoodSettings.MAX;
    }
  }
}
