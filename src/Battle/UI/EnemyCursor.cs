/*
 * Moves an on-screen cursor over a TextMeshPro text to act out the opponent's actions: pointing at
 * a word, sweeping along a line, wandering between random spots, and sliding off either side.
 * Every targeting method reads word, line and character geometry from m_targetText.textInfo, so it
 * needs laid-out text. Most methods return a DOTween tween that callers can chain or wait on.
 * Moves that chain further moves return only the first tween. Pointing speed is set by m_speed
 * through GetPointingDuration. The RectTransform is fetched lazily in each entry point, so no
 * setup call is needed.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Grammarian.Battle.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class EnemyCursor : MonoBehaviour
	{
		[SerializeField] private TMP_Text m_targetText;
		[Range(0, 25), SerializeField] private float m_speed = 1;

		private RectTransform m_rectTransform;


		#region Enemy's skills

		/// <summary>
		/// The target is the midpoint of the word's first-character bottom-left and last-character
		/// top-right corners, which is the centre of the word's box; travel time comes from
		/// distance and m_speed.
		/// </summary>
		public Tween PointWord(int wordIndex, TweenCallback onComplete = null)
		{
			try
			{
				if (m_rectTransform == null)
					m_rectTransform = GetComponent<RectTransform>();

				var word = m_targetText.textInfo.wordInfo[wordIndex];
				var firstChar = m_targetText.textInfo.characterInfo[word.firstCharacterIndex];
				var lastChar = m_targetText.textInfo.characterInfo[word.lastCharacterIndex];
				var endPosition = 0.5f * (firstChar.bottomLeft + lastChar.topRight);

				var startPos = (Vector2)m_rectTransform.localPosition;
				var endPos = (Vector2)endPosition;
				var duration = GetPointingDuration(startPos, endPos);

				return onComplete != null ?
					m_rectTransform
						.DOLocalMove(endPosition, duration)
						.SetEase(Ease.InOutBack)
						.OnComplete(onComplete) :
					
					m_rectTransform
						.DOLocalMove(endPosition, duration)
						.SetEase(Ease.InOutBack);
			}
			catch (System.Exception e)
			{
				Debug.Log(e.ToString());
				return onComplete != null ?
					m_rectTransform
					.DOLocalMove(m_rectTransform.localPosition, 1)
					.OnComplete(onComplete) :

					m_rectTransform
					.DOLocalMove(m_rectTransform.localPosition, 1)
					.SetEase(Ease.InOutBack);
			}
		}
		/// <summary>
		/// Same targeting as the overload above, but the caller sets the duration instead of
		/// deriving it from speed.
		/// </summary>
		public Tween PointWord(int wordIndex, float duration, TweenCallback onComplete = null)
		{
			try
			{
				if (m_rectTransform == null)
					m_rectTransform = GetComponent<RectTransform>();

				var word = m_targetText.textInfo.wordInfo[wordIndex];
				var firstChar = m_targetText.textInfo.characterInfo[word.firstCharacterIndex];
				var lastChar = m_targetText.textInfo.characterInfo[word.lastCharacterIndex];
				var endPosition = 0.5f * (firstChar.bottomLeft + lastChar.topRight);

				return onComplete != null ?
					m_rectTransform
						.DOLocalMove(endPosition, duration)
						.SetEase(Ease.InOutBack)
						.OnComplete(onComplete) :

					m_rectTransform
						.DOLocalMove(endPosition, duration)
						.SetEase(Ease.InOutBack);
			}
			catch (System.Exception e)
			{
				Debug.Log(e.ToString());
				return onComplete != null ?
					m_rectTransform
						.DOLocalMove(m_rectTransform.localPosition, 1)
						.OnComplete(onComplete) :

					m_rectTransform
						.DOLocalMove(m_rectTransform.localPosition, 1)
						.SetEase(Ease.InOutBack);
			}
		}
		/// <summary>
		/// An out-of-range lineIndex, such as -1, is replaced by a random line. If the cursor is
		/// more than 5 units from the line's start, it first moves there over 1 second and then
		/// calls itself again with the resolved index. That second call finds it close enough and
		/// sweeps to the line's last character over duration. Only the first tween is returned.
		/// </summary>
		public Tween ReadLine(float duration, int lineIndex, TweenCallback onComplete = null)
		{
			if (m_rectTransform == null)
				m_rectTransform = GetComponent<RectTransform>();

			var boundaries = m_targetText.rectTransform.rect;
			Vector3 endPosition = m_rectTransform.localPosition;
			Vector3 restPosition = m_rectTransform.localPosition;

			try
			{
				if (lineIndex < 0 || lineIndex >= m_targetText.textInfo.lineCount)
					lineIndex = Random.Range(0, m_targetText.textInfo.lineCount);

				var line = m_targetText.textInfo.lineInfo[lineIndex];
				var firstChar = m_targetText.textInfo.characterInfo[line.firstCharacterIndex];
				var lastChar = m_targetText.textInfo.characterInfo[line.lastCharacterIndex];
				// The vertical centre of the line is the midpoint of its ascender and descender,
				// so both ends of the sweep share one y.
				var linePosY = (line.descender + line.ascender) * 0.5f;

				endPosition.x = (firstChar.bottomLeft.x + firstChar.topRight.x) * 0.5f;
				restPosition.x = (lastChar.topLeft.x + lastChar.topRight.x) * 0.5f;
				endPosition.y = linePosY;
				restPosition.y = linePosY;
			}
			catch { }

			if (Vector2.Distance(m_rectTransform.localPosition, endPosition) > 5f)
			{
				return m_rectTransform.DOLocalMove(endPosition, 1).OnComplete(
					() => ReadLine(duration, lineIndex, onComplete));
			}

			return onComplete == null ? 
				m_rectTransform.DOLocalMove(restPosition, duration) :
				m_rectTransform.DOLocalMove(restPosition, duration).OnComplete(onComplete);
		}
		public Tween Browse(float duration, TweenCallback onComplete = null)
		{
			if (m_rectTransform == null)
				m_rectTransform = GetComponent<RectTransform>();

			var boundaries = m_targetText.rectTransform.rect;
			Vector3 endPosition;

			#region Find a point to stay
			// Tries the centre of a random word and keeps the current z so the cursor stays in its
			// layer.
			try
			{
				var wordIndex = Random.Range(0, m_targetText.textInfo.wordCount);
				var word = m_targetText.textInfo.wordInfo[wordIndex];
				var firstChar = m_targetText.textInfo.characterInfo[word.firstCharacterIndex];
				var lastChar = m_targetText.textInfo.characterInfo[word.lastCharacterIndex];
				endPosition = 0.5f * (firstChar.bottomLeft + lastChar.topRight);
				endPosition.z = m_rectTransform.localPosition.z;
			}
			catch
			{
				// If the word lookup fails, any random point inside the text's rect is used
				// instead.
				endPosition = new Vector3(
					Random.Range(boundaries.xMin, boundaries.xMax),
					Random.Range(boundaries.yMin, boundaries.yMax),
					m_rectTransform.localPosition.z);
			}
			#endregion

			return onComplete != null ?
				m_rectTransform.DOLocalMove(endPosition, duration).OnComplete(onComplete) :
				m_rectTransform.DOLocalMove(endPosition, duration);
		}
		/// <summary>
		/// Hops between random points in the text rect until the time budget runs out. The budget
		/// is spent at pointing speed. For example, with duration 5 and a 2 s first hop, 3 s
		/// remain; if the next hop takes 4 s, the remainder goes negative and that hop runs in full
		/// with onComplete, for 6 s in total.
		/// </summary>
		public Tween LoopingBrowse(float duration, TweenCallback onComplete = null)
		{
			if (m_rectTransform == null)
				m_rectTransform = GetComponent<RectTransform>();

			var boundaries = m_targetText.rectTransform.rect;
			var endPosition = new Vector3(
				Random.Range(boundaries.xMin, boundaries.xMax),
				Random.Range(boundaries.yMin, boundaries.yMax),
				m_rectTransform.localPosition.z);
			var tweenDuration = GetPointingDuration(m_rectTransform.localPosition, endPosition);

			var remainder = duration - tweenDuration;
			// While time remains, the completion callback starts the next hop with the leftover
			// budget; onComplete fires only on the last hop.
			if (remainder > 0)
			{
				// tween to this position first
				return m_rectTransform.DOLocalMove(endPosition, tweenDuration).OnComplete(
					() => LoopingBrowse(remainder, onComplete));
			}
			

			return onComplete == null ?
				m_rectTransform.DOLocalMove(endPosition, tweenDuration) :
				m_rectTransform.DOLocalMove(endPosition, tweenDuration).OnComplete(onComplete);
		}
		#endregion

		#region Show in/out
		/// <summary>
		/// Jumps instantly off the left edge, keeping y and z; the tweened overloads below move
		/// only x.
		/// </summary>
		public void GoToLeftBorder()
		{
			if (m_rectTransform == null)
				m_rectTransform = GetComponent<RectTransform>();

			var restPosition = new Vector3(
				GetBorderXPosition(true),
				m_rectTransform.localPosition.y,
				m_rectTransform.localPosition.z);
			m_rectTransform.localPosition = restPosition;
		}
		public void GoToRightBorder()
		{
			if (m_rectTransform == null)
				m_rectTransform = GetComponent<RectTransform>();

			var restPosition = new Vector3(
				GetBorderXPosition(false),
				m_rectTransform.localPosition.y,
				m_rectTransform.localPosition.z);
			m_rectTransform.localPosition = restPosition;
		}
		public Tween GoToLeftBorder(float duration)
		{
			return GoToBorder(duration, true);
		}
		public Tween GoToRightBorder(float duration)
		{
			return GoToBorder(duration, false);
		}
		private Tween GoToBorder(float duration, bool isLeftBorder)
		{
			if (m_rectTransform == null)
				m_rectTransform = GetComponent<RectTransform>();

			return m_rectTransform
				.DOLocalMoveX(
					GetBorderXPosition(isLeftBorder),
					duration);
		}
		/// <summary>
		/// Places the cursor two of its own widths beyond the text rect's edge. For example, with
		/// xMin -400 and a cursor 50 wide, the left border is -500.
		/// </summary>
		private float GetBorderXPosition(bool isLeftBorder)
		{
			var widthMultiplier = 2;
			var addedPadding = m_rectTransform.rect.width * widthMultiplier;

			if (!isLeftBorder)
				return m_targetText.rectTransform.rect.xMax + addedPadding;
			return m_targetText.rectTransform.rect.xMin - addedPadding;
		}
		#endregion


		/// <summary>
		/// Distance is scaled by 0.01, so 300 units at m_speed 1 take 3 s, and at m_speed 2 take
		/// 1.5 s. Speed is floored at one fixed timestep so a zero m_speed never divides by zero.
		/// </summary>
		private float GetPointingDuration(Vector2 startPosition, Vector2 endPosition)
		{
			var distance = Vector2.Distance(endPosition, startPosition) * 0.01f;
			var speed = Mathf.Max(m_speed, Time.fixedDeltaTime);
			return distance / speed;
		}
	}
}
