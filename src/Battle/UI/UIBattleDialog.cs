/*
 * Shows speech balloons for the player on the left and the enemy on the right. Portraits and
 * dialog sets are chosen once in Initialize, then ShowDialog picks a line by answer result.
 */
using Grammarian;
using Grammarian.Battle;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.Battle.UI
{
	public class UIBattleDialog : MonoBehaviour
	{
		[SerializeField] private BattleAssets m_assets;

		[SerializeField] private DialogBalloon m_leftBalloon;
		[SerializeField] private DialogBalloon m_rightBalloon;
		[SerializeField] private Image m_leftPortrait;
		[SerializeField] private Image m_rightPortrait;

		private DialogAssets m_playerDialog;
		private DialogAssets m_enemyDialog;

		public void Initialize(string stageID)
		{
			try
			{
				#region Assign player's dialog
				m_leftPortrait.sprite = m_assets.PlayerPortrait;
				m_leftPortrait.SetNativeSize();
				m_playerDialog = m_assets.playerDialog;
				#endregion

				#region Assign enemy's dialog
				// The enemy is matched by the topic ID derived from the stage. With no match, the
				// right portrait and enemy dialog are left unchanged.
				var topicID = StageInfo.GetTopicID(stageID);
				var enemyIndex = m_assets.enemyData.FindIndex(x => x.topicID == topicID);
				if (enemyIndex >= 0)
				{
					var enemy = m_assets.enemyData[enemyIndex];

					m_rightPortrait.sprite = enemy.sprite;
					m_rightPortrait.SetNativeSize();

					m_enemyDialog = enemy.dialog;
				}
				#endregion
			}
			catch(System.Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}
		/// <summary>
		/// Maps the feedback code to a dialog type; any other code, such as the -99 unknown code,
		/// shows nothing.
		/// </summary>
		public void ShowDialog(PlayerType speaker, int feedbackCode)
		{
			switch (feedbackCode)
			{
				case AnswerFeedback.CORRECT_CODE:
					ShowDialog(speaker, DialogAssets.Type.Correct);
					break;
				case AnswerFeedback.WRONG_CODE:
					ShowDialog(speaker, DialogAssets.Type.Wrong);
					break;
				case AnswerFeedback.MISSING_CODE:
					ShowDialog(speaker, DialogAssets.Type.Missing);
					break;
			}
		}
		/// <summary>
		/// Only Player and Enemy speak; other speakers are ignored. Errors from a missing dialog
		/// set or balloon are swallowed, so no line is shown.
		/// </summary>
		public void ShowDialog(PlayerType speaker, DialogAssets.Type dialogType)
		{
			try
			{
				switch (speaker)
				{
					case PlayerType.Player:
						m_leftBalloon.Show(m_playerDialog.GetLine(dialogType));
						break;
					case PlayerType.Enemy:
						m_rightBalloon.Show(m_enemyDialog.GetLine(dialogType));
						break;
				}
			}
			catch { }
		}
	}
}
