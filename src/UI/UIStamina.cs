/*
 * Shows the active PlayerManager's stamina each frame as a percentage on a 0 to 100 scale.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PixelCrushers;
using Grammarian.Gameplay;

namespace Grammarian.UI {
  public class UIStamina : MonoBehaviour {
    public TMP_Text energyText;
    public Image energyBar;

    private PlayerManager m_manager;

    private void Awake() {
      m_manager = PlayerManager.GetActiveObject();
    }

    private void Update() {
      if (m_manager == null) { return; }
      Repaint();
    }

    public void Repaint() {
      // The cast truncates, so a stamina of 57.8 reads "57%" while the bar fills to 0.578.
      energyText.text = $"{(int)m_manager.stamina}%";
      energyBar.fillAmount = m_manager.stamina / 100f;
    }
  }
}
