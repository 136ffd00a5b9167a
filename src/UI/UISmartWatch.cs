/*
 * Runs the watch animations for a stamina or mood increase. Each Play call restarts an Animator
 * state, plays a sound, and freezes the matching bar for a delay before re-enabling and repainting
 * it. Pending delay tweens from either call are completed first, so a bar frozen by an earlier
 * call is re-enabled before the new freeze starts.
 */
using UnityEngine;
using UnityEngine.UI;
using Grammarian.Gameplay;
using PixelCrushers;
using DG.Tweening;

namespace Grammarian.UI {
  public class UISmartWatch : MonoBehaviour {
    public UIStamina staminaUI;
    public UIMood moodUI;
    public UIGameTime timeUI;
    public UITimeProgress timebar;
    public float staminaDuration = 1f;
    public float popDuration = 1f;
    public AudioReferer staminaIncreaseSound;
    public AudioReferer moodIncreaseSound;

    private Animator m_animator;
    private Tween m_staminaTween = null;
    private Tween m_moodTween = null;
    /// <summary>
    /// Hashed from "IsTimeOut" in Awake, so IsTimeOut works only after Awake has run.
    /// </summary>
    private int m_timoutKey = 0;

    public bool IsTimeOut {
      get {
        // Any exception from the Animator makes the getter return false.
        try {
          return m_animator.GetBool(m_timoutKey);  
        }
        catch {
        }
        return false;
      }
      set {
        m_animator.SetBool(m_timoutKey, value);
      }
    }

    private void Awake() {
      m_animator = GetComponent<Animator>();
      m_timoutKey = Animator.StringToHash("IsTimeOut");
    }

    public void StopAnimation() {
      m_animator.Play("empty");
      FinishTween(m_staminaTween, m_moodTween);
    }

    public void PlayStamina() {
      m_animator.Play("watch energy", 0, 0f);

      staminaIncreaseSound?.Play();

      FinishTween(m_staminaTween, m_moodTween);
      // Disabling UIStamina stops its per-frame Repaint, so the bar keeps its old value until the
      // tween fires.
      staminaUI.enabled = false;
      m_staminaTween = DOVirtual.DelayedCall(staminaDuration, () => {
        staminaUI.enabled = true;
        staminaUI.Repaint();
      });
    }

    public void PlayMood() {
      m_animator.Play("watch pop", 0, 0f);
      moodIncreaseSound?.Play();
      FinishTween(m_staminaTween, m_moodTween);
      moodUI.enabled = false;
      m_moodTween = DOVirtual.DelayedCall(popDuration, () => {
        moodUI.enabled = true;
        moodUI.Repaint();
      });
    }

    private void FinishTween(params Tween[] tweens) {
      foreach (var tween in tweens) {
        if (tween != null) { 
          if (tween.active) {
            tween.Complete(true);
          }
        }
      }
    }
    
  }
}
