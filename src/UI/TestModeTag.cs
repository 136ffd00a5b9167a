/*
 * Shows a text label only while test mode is enabled in the shared gameplay settings, filling it
 * with one of two test-mode messages.
 */
using UnityEngine;
using TMPro;
using HyperCasual.Gameplay;
using HyperCasual.Core;

namespace Grammarian.UI
{
    public class TestModeTag : MonoBehaviour
    {
        [SerializeField] TMP_Text m_targetText;

        private void Start()
        {
            m_targetText.gameObject.SetActive(GameplaySettings.Instance.EnableTestMode);

            // CanPlay picks the message, and the text is set even when the label is hidden.
            if (GameplaySettings.Instance.testMode.CanPlay())
            {
                m_targetText.text = GameplaySettings.Instance.testMode.AvailableMessage;
            }
            else
            {
                m_targetText.text = GameplaySettings.Instance.testMode.ExpiredMessage;
            }
        }
    }
}
