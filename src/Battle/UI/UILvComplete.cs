/*
 * Shows the end-of-battle result panel and moves the game on from it. Show decides win or loss
 * from the two scores, fills in names, scores, portraits and the score bar, tints the portraits
 * and reveals the continue button after a delay. Continue updates and saves stage progress, then
 * either plays an after-battle dialog or fades the music, and finally loads the next scene through
 * the screen fader. Continue relies on the win flag and stage ID that Show sets, so Show must run
 * first.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

namespace Grammarian.Battle.UI
{
    using Gameplay;
    using Grammarian.UI;

    public class UILvComplete : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_winTitle = null;
        [SerializeField]
        private RectTransform m_winParticle = null;
        [SerializeField]
        private RectTransform m_winObject = null;
        [SerializeField]
        private TMP_Text m_jobTitle = null;
        [SerializeField]
        private Color m_winColor;
        [SerializeField]
        private RectTransform m_loseTitle = null;
        [SerializeField]
        private RectTransform m_loseParticle = null;
        [SerializeField]
        private RectTransform m_loseObject = null;
        [SerializeField]
        private TMP_Text m_demoteMessage = null;
        [SerializeField]
        private Color m_loseColor;
        [SerializeField]
        private float m_colorDuration = 0.25f;
        [SerializeField]
        private TMP_Text m_playerName = null;
        [SerializeField]
        private TMP_Text m_playerScore = null;
        [SerializeField]
        private Image m_playerPortrait = null;
        [SerializeField]
        private TMP_Text m_enemyName = null;
        [SerializeField]
        private TMP_Text m_enemyScore = null;
        [SerializeField]
        private Image m_enemyPortrait = null;
        [SerializeField]
        private Button m_continueButton = null;
        [SerializeField]
        private float m_buttonDelay = 3f;
        [SerializeField]
        private Image m_scoreBar = null;
        [SerializeField]
        private RectTransform m_officeUpgradeNotif = null;

        private bool m_isPlayerWin = false;
        private string m_stageID = "";

        public void Show(string stageID, float playerScore, float enemyScore, BattleAssets.EnemyData enemyData, Sprite playerPortrait)
        {
            m_stageID = stageID;
            // Equal scores count as a player win.
            m_isPlayerWin = playerScore >= enemyScore;

            m_winTitle.gameObject.SetActive(m_isPlayerWin);
            m_winParticle.gameObject.SetActive(m_isPlayerWin);
            m_winObject.gameObject.SetActive(m_isPlayerWin);
            m_loseTitle.gameObject.SetActive(!m_isPlayerWin);
            m_loseParticle.gameObject.SetActive(!m_isPlayerWin);
            m_loseObject.gameObject.SetActive(!m_isPlayerWin);

            m_playerName.text = SavegameManager.Instance.data.playerName;
            // Scores are cast to int, so 12.9 displays as 12.
            m_playerScore.text = ((int)playerScore).ToString();
            m_playerPortrait.sprite = playerPortrait;
            m_playerPortrait.SetNativeSize();

            m_enemyName.text = enemyData.name;
            m_enemyScore.text = ((int)enemyScore).ToString();
            m_enemyPortrait.sprite = enemyData.sprite;
            m_enemyPortrait.SetNativeSize();

            m_continueButton.gameObject.SetActive(false);

            // Shown when OfficeSettings reports an office upgrade for this stage.
            m_officeUpgradeNotif.gameObject.SetActive(OfficeSettings.Instance.WillUpgradeOffice(m_stageID));

            m_scoreBar.fillAmount = UIBattleProgress.CalculateFillAmount(playerScore, enemyScore, BattleSettings.Instance.winningGap);

            if (m_isPlayerWin)
            {
                m_jobTitle.text = OfficeSettings.Instance.GetNextJobTitle(m_stageID);
                m_playerPortrait.DOColor(m_winColor, m_colorDuration);
                m_enemyPortrait.DOColor(m_loseColor, m_colorDuration);
            }
            else
            {
                // Demotion target is the current stage index plus demotePenalty, clamped to valid
                // stages; with a penalty of -2 at stage 1, the result -1 is clamped to 0.
                int demoteStage = Mathf.Clamp(StageInfo.Instance.GetIndex(stageID) + BattleSettings.Instance.demotePenalty,
                    0, StageInfo.Instance.GetMaxStageIndex());
                string briefingID = StageInfo.Instance.GetBriefingID(demoteStage);
                // The "[level]" token in the message becomes that stage's briefing ID.
                m_demoteMessage.text = m_demoteMessage.text.Replace("[level]", briefingID);
                m_playerPortrait.DOColor(m_loseColor, m_colorDuration);
                m_enemyPortrait.DOColor(m_winColor, m_colorDuration);
            }

            gameObject.SetActive(true);
            // Invoked by method name, so the button appears only after m_buttonDelay seconds.
            this.Invoke("EnableButton", m_buttonDelay);
        }

        private void EnableButton()
        {
            m_continueButton.gameObject.SetActive(true);
        }

        public void Continue()
        {
            m_continueButton.gameObject.SetActive(false);
            // Progress is saved before the next scene is chosen, since GetNextSceneName reads the
            // saved stage state.
            UpdateSaveGame();

            // check if dialogue needs to be played
            BattleManager bm = FindObjectOfType<BattleManager>();
            UIDialog.TriggerType trigger = UIDialog.TriggerType.AfterBattle;
            string nextScene = GetNextSceneName();
            // A dialog with an empty board name falls through to the plain fade and scene load.
            if (bm.UIDialog.HasDialog(m_stageID, trigger, true))
            {
                string boardName = bm.UIDialog.GetBoardName(m_stageID, trigger);
                if (!string.IsNullOrEmpty(boardName))
                {
                    // if one, then play it
                    // slowly fade out music
                    bm.BGMSource.DOFade(0f, CanvasFader.Instance.showDuration).OnComplete(() =>
                    {
                        // after fadeout then close UI 
                        gameObject.SetActive(false);
                    });

                    // open dialogue page
                    // when dialogue is finished, then load next scene
                    bm.UIDialog.Play(boardName, () =>
                    {
                        OpenNextScene(nextScene);
                    });

                    // return to not close battle scene
                    return;
                }
            }

            // if no dialogue is played
            bm.BGMSource.DOFade(0f, 1f).OnComplete(() =>
            {
                // after fadeout then open next scene
                OpenNextScene(nextScene);
            });
        }

        /// <summary>
        /// A win adds one stage; a loss runs the loop once per step of a negative demotePenalty, so
        /// -2 subtracts two stages and zero or a positive value subtracts none.
        /// </summary>
        private void UpdateSaveGame()
        {
            // if win then go to next stage
            if (m_isPlayerWin)
                SavegameManager.Instance.AddStage();

            // if lose to go back a stage
            else
            {
                for (int i = BattleSettings.Instance.demotePenalty; i < 0; i++)
                    SavegameManager.Instance.SubtractStage();
            }


            // save game
            SavegameManager.Instance.Save();
        }

        /// <summary>
        /// The scene loads from the fader's event once the fader has shown, and the music manager,
        /// if found, is unpaused.
        /// </summary>
        private void OpenNextScene(string sceneName)
        {
            CanvasFader.FaderEvent loadNextScene = new CanvasFader.FaderEvent();
            loadNextScene.AddListener(() =>
            {
                SceneManager.LoadScene(sceneName);
                FindObjectOfType<MusicManager>()?.Unpause();
            });
            CanvasFader.Instance.Show(loadNextScene, null);
        }

        /// <summary>
        /// A win that reaches the last stage leads to the demo end scene in demo builds and to the
        /// outro otherwise; any other result returns to the current apartment's scene.
        /// </summary>
        private string GetNextSceneName()
        {
            if (m_isPlayerWin && SavegameManager.Instance.MaxStageReached())
            {
                if (GameplaySettings.Instance.EnableDemo)
                    return GameplaySettings.Instance.endDemoScene;
                else
                    return GameplaySettings.Instance.outroScene;
            }

            return ApartmentSettings.Instance.GetCurrentApartmentData().sceneName;
        }
    }

}
