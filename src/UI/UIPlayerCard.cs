/*
 * Player card showing an avatar chosen by gender, plus name, level, job title and money from the
 * save data. It caches those four saved values and repaints on every enable, and on any frame
 * where one of them differs.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Grammarian.UI {
  public class UIPlayerCard : MonoBehaviour {

    [Header("Assets")]
    public Sprite maleSprite;
    public Sprite femaleSprite;

    [Header("Components")]
    public Image mainImage;
    public TMP_Text nameText;
    public TMP_Text levelText;
    public TMP_Text jobText;
    public TMP_Text moneyText;

    private Gender m_playerGender;
    private string m_playerName;
    private string m_playerStage;
    private int m_playerMoney;

    private void OnEnable() {
      RepaintUI();  
    }

    public void RepaintUI() {
      var savegame = SavegameManager.Instance.data;
      m_playerGender = savegame.playerGender;
      m_playerName = savegame.playerName;
      m_playerStage = savegame.currentStage;
      m_playerMoney = savegame.money;


      mainImage.sprite = m_playerGender == Gender.Female ? femaleSprite : maleSprite;
      nameText.text = m_playerName;
      // Level is the current stage's index plus one, so the first stage reads "LV 1"; the job
      // title comes from the same stage.
      levelText.text = $"LV {StageInfo.Instance.GetIndex(m_playerStage)+1}";
      jobText.text = OfficeSettings.Instance.GetJobTitle(m_playerStage);
      moneyText.text = m_playerMoney.ToString();
    }

    /// <summary>
    /// Compares against the values cached by the last repaint.
    /// </summary>
    private bool HasAnyChange() {
      var savegame = SavegameManager.Instance.data;
      return m_playerGender != savegame.playerGender
       || m_playerName != savegame.playerName
       || m_playerStage != savegame.currentStage
       || m_playerMoney != savegame.money;
    }

    private void Update() {
      if (HasAnyChange()) {
       RepaintUI();
      }
    }
  }
}
