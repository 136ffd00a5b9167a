/*
 * Plays a full-screen "versus" transition showing the player's and enemy's portraits and names,
 * then destroys itself.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Collections;

namespace Grammarian.Battle.UI
{
	public class FaderBeginBattle : MonoBehaviour
	{
		[SerializeField] private BattleAssets m_battleAssets;

		[SerializeField] private Image m_playerPortrait;
		[SerializeField] private TMP_Text m_playerName;
		[SerializeField] private Image m_enemyPortrait;
		[SerializeField] private TMP_Text m_enemName;

		private Animator m_animator;
		private bool m_showing;

		[SerializeField] private float m_stayDuration = 1;
		private const float M_SHOW_DURATION = 0.7f;
		private const float M_HIDE_DURATION = 0.6f;

		/// <summary>
		/// Fills the enemy from the stage's data and the player name from save data.
		/// </summary>
		public void Initialize(string stageID)
		{
			var enemyData = m_battleAssets.GetEnemyData(stageID);
			this.Initialize(m_battleAssets.PlayerPortrait,
				SavegameManager.Instance.data.playerName,
				enemyData.sprite,
				enemyData.name);
		}
		/// <summary>
		/// Must run before Show, because it caches the Animator that IE_Show plays. It also resets
		/// the showing flag. The object is kept across scene loads so the transition can finish
		/// after the scene changes.
		/// </summary>
		public void Initialize(
			Sprite playerSprite, string playerName, 
			Sprite enemySprite, string enemyName)
		{
			m_animator = GetComponent<Animator>();
			m_showing = false;

			m_playerName.text = playerName;
			m_playerPortrait.sprite = playerSprite;
			m_playerPortrait.SetNativeSize();

			m_enemName.text = enemyName;
			m_enemyPortrait.sprite = enemySprite;
			m_enemyPortrait.SetNativeSize();

			DontDestroyOnLoad(this.gameObject);
		}
		/// <summary>
		/// m_showing makes repeated calls do nothing while a transition is already running.
		/// </summary>
		public void Show(UnityAction onCovered = null, UnityAction onCompleted = null)
		{
			if(m_showing)
				return;

			m_showing = true;
			gameObject.SetActive(true);
			StartCoroutine(IE_Show(onCovered, onCompleted));
		}



		/// <summary>
		/// The sequence runs in order: play the show clip, wait 0.7 s, invoke onCovered, hold for
		/// m_stayDuration, play the hide clip, wait 0.6 s, invoke onCompleted, then destroy the
		/// object. The waits are fixed values and are not read from the animator.
		/// </summary>
		public IEnumerator IE_Show(UnityAction onCovered = null, UnityAction onCompleted = null)
		{
			m_animator.Play("fader vs show");
			yield return new WaitForSeconds(M_SHOW_DURATION);
			
			onCovered?.Invoke();
			// The hold is at least one fixed timestep even if m_stayDuration is set to zero or
			// below.
			yield return new WaitForSeconds(Mathf.Max(m_stayDuration, Time.fixedDeltaTime));

			m_animator.Play("fader vs hide");
			yield return new WaitForSeconds(M_HIDE_DURATION);

			onCompleted?.Invoke();
			Destroy(this.gameObject);
		}
	}
}
