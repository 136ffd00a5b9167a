/*
 * Shows the opponent's current document as "n/total" and replays a "Show_In" animation each time
 * that index changes.
 */
using DG.Tweening;
using Grammarian.Battle.Gameplay;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Grammarian.Battle.UI
{
	public class EnemyDocumentIndex : MonoBehaviour
	{
		[SerializeField] private TMP_Text m_text;

		private BattleManager m_battleManager;
		private int m_sIndex;
		private DOTweenAnimation m_animation;
		private List<Tween> m_tweens;

		/// <summary>
		/// Polls at each end of frame until a BattleManager with an AIManager exists, then fills
		/// the text once.
		/// </summary>
		private IEnumerator Start()
		{
			var wff = new WaitForEndOfFrame();
			m_animation = GetComponent<DOTweenAnimation>();
			m_tweens = m_animation.GetTweens();

			// UpdateUI returns early until both references exist, so the calls from OnEnable and
			// Update do nothing before this loop succeeds.
			while (m_battleManager == null || m_battleManager.AIManager == null)
			{
				m_battleManager = FindObjectOfType<BattleManager>();
				yield return wff;
			}

			yield return wff;
			UpdateUI();
		}
		private void OnEnable()
		{
			UpdateUI();
		}
		private void Update()
		{
			if(m_battleManager == null || m_battleManager.AIManager == null)
				return;

			// m_sIndex caches the last index shown, so the text and animation refresh only on
			// change.
			if(m_battleManager.AIManager.CurrentDocumentIndex != m_sIndex)
			{
				UpdateUI();
				RestartTweens(m_tweens);
			}
		}
		public void UpdateUI()
		{
			if(m_battleManager == null || m_battleManager.AIManager == null)
				return;

			// The index is shown one-based: index 0 of 3 documents reads "1/3".
			m_text.text = GetMessage(
					m_battleManager.AIManager.CurrentDocumentIndex + 1,
					m_battleManager.documents.Count);

			m_sIndex = m_battleManager.AIManager.CurrentDocumentIndex;
		}
		private string GetMessage(int docIndex, int totalDocument)
		{
			return $"{docIndex}/{totalDocument}";
		}
		private void RestartTweens(List<Tween> tweens)
		{
			m_animation.DORestartById("Show_In");
		}
	}
}
