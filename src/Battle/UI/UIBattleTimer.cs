/*
 * Fills a progress bar with the fraction of battle time left, read every frame from a
 * BattleManager found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.Battle.UI
{
    using Gameplay;
    
    public class UIBattleTimer : MonoBehaviour
    {
        [SerializeField]
        private Image m_progressbar;

        private BattleManager m_battleManager;

        private void OnEnable()
        {
            if (m_battleManager == null)
                m_battleManager = FindObjectOfType<BattleManager>();
        }

        void Update()
        {
            if (m_battleManager == null)
                return;

            try
            {
                // Example: 30 remaining of a 60 maximum gives a fill of 0.5; errors are swallowed.
                m_progressbar.fillAmount = m_battleManager.RemainingTime / m_battleManager.MaxTimer;
            }
            catch
            {

            }
        }
    }
}
