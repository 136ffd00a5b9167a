using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Grammarian.Gameplay;

namespace Grammarian.UI {
  /// <summary>
  /// Reminder dialog that pauses the time manager while visible; the onFinish callback runs once
  /// when it closes.
  /// </summary>
  public class UIReminderWindow : MonoBehaviour {

    [Header("Components")]
    public TMP_Text titleText;
    public TMP_Text messageText;
    public Button okButton;

    private UnityEngine.Events.UnityAction m_onFinish = null;
    private bool m_timeState = false;
    private bool m_init = false;

    public void Show(ReminderAssets.ReminderMessage reminderMessage, UnityEngine.Events.UnityAction onFinish = null) {
      Init();
      m_onFinish = onFinish;
      titleText.text = reminderMessage.title;
      messageText.text = reminderMessage.message;
      gameObject.SetActive(true);
    }

    /// <summary>
    /// The window is hidden before the callback runs, and the callback is cleared before it runs,
    /// so a later Close can't run it again and a reminder it shows keeps its own.
    /// </summary>
    public void Close() {
      gameObject.SetActive(false);
      var onFinish = m_onFinish;
      m_onFinish = null;
      onFinish?.Invoke();
    }

    /// <summary>
    /// Guards against adding the OK listener twice, since both Awake and Show call this.
    /// </summary>
    private void Init() {
      if (!m_init) {
        okButton.onClick.AddListener(Close);
        m_init = true;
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

    private void Awake() {
      Init();
    }

    /// <summary>
    /// Pause and resume follow visibility, so any path that hides the window restores time.
    /// </summary>
    private void OnEnable() {
      SetTime(false);
    }

    private void OnDisable() {
      SetTime(true);
    }
    
  }
}
