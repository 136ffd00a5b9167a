/*
 * Drives the score bar between player and enemy. UpdateProgress compares new scores with the last
 * ones it saw and launches particles toward the bar's fill edge; when they arrive, the bar is
 * tweened and the score text updated. The fill is a 0.5 midpoint shifted by the score difference
 * relative to the winning gap. Enemy particles start at the enemy cursor when both sides are on
 * the same document, otherwise at a fixed point. Update moves a centre marker along the bar every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Grammarian.Battle.Gameplay;
namespace Grammarian.Battle.UI
{
    public class UIBattleProgress : MonoBehaviour
    {
        [SerializeField] ParticleSpawner m_playerParticleSpawner;
        [SerializeField] ParticleSpawner m_enemyParticleSpawner;
        [SerializeField] ParticleSpawner m_wrongParticleSpawner;
        [SerializeField] UIScoreText m_uiPlayerScore;
        [SerializeField] UIScoreText m_uiEnemyScore;
        [SerializeField] Image m_progressBar;
        [SerializeField] Transform m_particleCenter;
        [SerializeField] Transform m_enemyParticleSpawnPosition;
        [SerializeField] float m_tweenDuration;

        BattleManager m_battleManager;
        Canvas m_canvas;
        /// <summary>
        /// Last scores passed to UpdateProgress, used to detect changes and their direction.
        /// </summary>
        float m_playerScore;
        float m_enemyScore;

        void Awake()
        {
            m_canvas = GetComponentInParent<Canvas>();
            m_battleManager = FindObjectOfType<BattleManager>();
        }

        public void UpdateProgress(float playerScore, float enemyScore, float winningGap, Vector3? clickPosition = null)
        {
            // Computed once so both particle callbacks tween to the same target.
            float fillAmt = CalculateFillAmount(playerScore, enemyScore, winningGap);

            if (m_playerScore != playerScore)
            {
                if (clickPosition != null)
                {
                    // A rise uses the side's own particles; a drop uses the wrong particles.
                    ParticleSpawner particleSpawner = playerScore >= m_playerScore ? m_playerParticleSpawner : m_wrongParticleSpawner;
                    // The click position is in screen space; its z is replaced before converting
                    // to world.
                    Vector3 clickWPosition = clickPosition.Value;
                    // The z is set as the canvas' distance from the camera for ScreenToWorldPoint.
                    clickWPosition.z = m_canvas.transform.position.z - m_canvas.worldCamera.transform.position.z;
                    clickWPosition = m_canvas.worldCamera.ScreenToWorldPoint(clickWPosition);
                    // The bar and score text change only when the particles finish.
                    particleSpawner.Spawn(clickWPosition, GetParticleTargetPosition(PlayerType.Player, 0), () =>
                    {
                        BarTween(fillAmt);
                        m_uiPlayerScore.UpdateScore(playerScore);
                    });
                }
                else
                {
                    // Without a click position, no particles are spawned and only the score text
                    // is updated.
                    m_uiPlayerScore.UpdateScore(playerScore);
                }
            }


            if (m_enemyScore != enemyScore)
            {
                // Enemy changes always spawn particles, rising or falling.
                ParticleSpawner particleSpawner = enemyScore >= m_enemyScore ? m_enemyParticleSpawner : m_wrongParticleSpawner;
                Vector3 spawnPos = GetParticleEnemyStartPosition();
                particleSpawner.Spawn(spawnPos, GetParticleTargetPosition(PlayerType.Enemy, 0), () =>
                 {
                     BarTween(fillAmt);
                     m_uiEnemyScore.UpdateScore(enemyScore);
                 });
            }



            // Stored at once, so a later call compares against these values even if particles are
            // still in flight.
            m_playerScore = playerScore;
            m_enemyScore = enemyScore;
        }

        /// <summary>
        /// Player 30, enemy 10, gap 40: diff 20 gives 0.75. Player 100, enemy 0: diff is clamped to
        /// 40, giving 1. Equal scores give 0.5.
        /// </summary>
        public static float CalculateFillAmount(float playerScore, float enemyScore, float winningGap)
        {
            try
            {
                float diff = (playerScore - enemyScore);
                diff = Mathf.Clamp(diff, -winningGap, winningGap);
                return 0.5f + 0.5f * diff / winningGap;
            }
            catch { }

            return 0.5f;
        }

        Vector3 GetParticleTargetPosition(PlayerType highlightType, float particleWidth)
        {
            Rect pBarRect = m_progressBar.rectTransform.rect;
            Vector2 pos = pBarRect.center;
            // Pins the target to the bar's ends when the fill is empty or full.
            if (m_progressBar.fillAmount <= 0)
            {
                pos.x = pBarRect.xMin;
            }
            else if (m_progressBar.fillAmount >= 1)
            {
                pos.x = pBarRect.xMax;
            }
            else
            {
                // The fill edge lies the filled share of the width from the left edge.
                pos.x = pBarRect.xMin + (pBarRect.xMax - pBarRect.xMin) * m_progressBar.fillAmount;
            }

            // Both callers pass 0, so this shift and the clamp keep x within the bar rect.
            pos.x += highlightType == PlayerType.Enemy ? particleWidth : -particleWidth;
            pos.x = Mathf.Clamp(pos.x, pBarRect.xMin + particleWidth, pBarRect.xMax - particleWidth);

            // Targets the edge as the bar is now, before any pending tween finishes.
            return m_progressBar.rectTransform.TransformPoint(pos);
        }

        Tween BarTween(float fillAmount)
        {
            return m_progressBar.DOFillAmount(fillAmount, m_tweenDuration);
        }

        Vector3 GetParticleEnemyStartPosition()
        {
            try
            {
                // Current document indexes of the player and the AI.
                int pDocID = m_battleManager.CurrentDocumentIndex;
                int eDocID = m_battleManager.AIManager.CurrentDocumentIndex;

                if (pDocID == eDocID)
                {
                    UIBattleDocument document = m_battleManager.documents[pDocID];
                    // Projects the enemy cursor to the screen with the document's camera, then
                    // back into this canvas's world at its depth.
                    Vector3 pos = document.Canvas.worldCamera.WorldToScreenPoint(document.enemyCursor.transform.position);
                    pos.z = m_canvas.transform.position.z - m_canvas.worldCamera.transform.position.z;
                    return m_canvas.worldCamera.ScreenToWorldPoint(pos);
                }
                else
                {
                    return m_enemyParticleSpawnPosition.position;
                }
            }
            catch { }
            return m_enemyParticleSpawnPosition.position;
        }

        void Update()
        {
            UpdateCenterParticle();
        }

        void UpdateCenterParticle()
        {
            // Center Highlighter;
            Vector3 pos = m_particleCenter.localPosition;
            // The marker's local x is the bar width times the fill; a 200-wide bar at fill 0.25
            // gives 50.
            pos.x = (m_progressBar.rectTransform.rect.xMax - m_progressBar.rectTransform.rect.xMin) * m_progressBar.fillAmount;
            m_particleCenter.localPosition = pos;
        }
    }
}
