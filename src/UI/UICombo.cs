/*
 * Mirrors ComboManager's combo counter on screen. Update polls the count, and on each change it
 * reads the manager's Data. A value means the combo rose: colors, caption and count are set,
 * "combo up" plays, and bonus popups may run. No value means a break animation if the panel is
 * visible, or a plain hide if it is not. EraseData follows every change, so each Data is used
 * once. A break hides the panel after 1.75 s unless a rise stops that coroutine first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Grammarian.Gameplay;

namespace Grammarian.UI {
    public class UICombo : MonoBehaviour {
        public Animator panel;
        public Animator moneyAnimator;
        public Animator moodAnimator;
        public TMP_Text comboText;
        public TMP_Text captionText;
        public ParticleSystem colorableParticle;
        public float moneyMoodDelay;
        public List<Image> colorableImages;
        public List<TMP_Text> colorableTexts;

        [SerializeField]
        private bool m_showBonus = true;

        private ComboManager m_manager;

        private int m_combo;
        private int m_shakingKey;

        private Coroutine m_bonusCoroutine;
        private Coroutine m_breakCoroutine;

        private void Awake() {
            m_combo = 0;
            m_shakingKey = Animator.StringToHash("isShaking");

            // Keeps the panel's animator state, such as the shaking flag, when the panel is turned
            // off and on.
            panel.keepAnimatorControllerStateOnDisable = true;
        }

        private void OnEnable() {
            // The manager is found only on the first enable. Every enable resets the shown count
            // and hides the panel.
            if (m_manager == null) {
                panel.SetBool(m_shakingKey, false);
                m_manager = FindObjectOfType<ComboManager>();
            }

            // Resetting to 0 makes a nonzero manager count look like a change on the next Update,
            // which repaints the panel.
            m_combo = 0;
            DisableUI();
        }

        private void Update() {
            if (m_manager == null) return;

            // Only the count is compared. For example, 3 going to 0 with no Data plays the break
            // animation if the panel is showing.
            if (m_combo != m_manager.combo) {
                m_combo = m_manager.combo;

                if (m_manager.Data.HasValue) {
                    SetUI(m_manager.Data.Value);
                } else if (panel.gameObject.activeInHierarchy) {
                    BreakUI();
                } else {
                    DisableUI();
                }

                m_manager.EraseData();
            }
        }

        private void SetUI(GameplaySettings.ComboSettings.Data data) {
            comboText.text = m_manager.combo.ToString();
            captionText.text = data.caption;
            // Changes made through this module copy apply to the particle system itself.
            var main = colorableParticle.main;
            main.startColor = data.color;

            foreach (var image in colorableImages) image.color = data.color;
            foreach (var text in colorableTexts) text.color = data.color;

            // A rise ends a pending break, which would otherwise hide the panel again.
            if (m_breakCoroutine != null) StopCoroutine(m_breakCoroutine);
            panel.gameObject.SetActive(true);
            panel.Play("combo up", 0, 0f);
            panel.SetBool(m_shakingKey, data.isShaking);

            if (m_showBonus) {
                if (m_bonusCoroutine != null) StopCoroutine(m_bonusCoroutine);

                m_bonusCoroutine = StartCoroutine(ie_bonus(data.bonusMoney, data.bonusMood));
            }
        }

        private void BreakUI() {
            panel.gameObject.SetActive(true);
            panel.Play("combo break", 0, 0f);
            panel.SetBool(m_shakingKey, false);

            if (m_breakCoroutine != null) StopCoroutine(m_breakCoroutine);

            m_breakCoroutine = StartCoroutine(ie_disable());
        }

        private void DisableUI() {
            panel.SetBool(m_shakingKey, false);
            panel.gameObject.SetActive(false);
        }

        /// <summary>
        /// The wait starts at one frame's deltaTime. Money adds 1 s plus the delay and mood adds 1
        /// s. With a delay of 0.5 and both bonuses, there is a 0.5 s wait and then dt+2.5 s. With
        /// neither bonus, both popups are hidden after dt.
        /// </summary>
        private IEnumerator ie_bonus(int bonusMoney, float bonusMood) {
            yield return new WaitForEndOfFrame();

            var moneyText = moneyAnimator.GetComponentInChildren<TMP_Text>(true);
            var moodTxt = moodAnimator.GetComponentInChildren<TMP_Text>(true);
            float duration = Time.deltaTime;

            // A popup shows only for a positive bonus and only when it has a text child.
            if (moneyText != null && bonusMoney > 0) {
                moneyText.text = bonusMoney.ToString();
                moneyAnimator.gameObject.SetActive(true);
                moneyAnimator.Play("bonus up", 0, 0f);
                yield return new WaitForSeconds(moneyMoodDelay);
                duration += 1f + moneyMoodDelay;
            }

            if (moodTxt != null && bonusMood > 0) {
                moodTxt.text = bonusMood.ToString();
                moodAnimator.gameObject.SetActive(true);
                moodAnimator.Play("bonus up", 0, 0f);
                duration += 1f;
            }

            yield return new WaitForSeconds(duration);

            // Both popups are hidden whichever ones were shown.
            moneyAnimator.gameObject.SetActive(false);
            moodAnimator.gameObject.SetActive(false);
        }

        private IEnumerator ie_disable() {
            yield return new WaitForSeconds(1.75f);

            DisableUI();
        }
    }
}
