/*
 * Makes the words of a TextMeshPro text respond to the pointer. While the pointer is over the
 * object, each LateUpdate hit-tests the mouse, tints the word under it and raises enter, exit and
 * hover events; pressing tints the pressed word, and a click reports the word under the mouse.
 * Tints are written straight into the text's mesh arrays and undone by copying from a snapshot
 * taken on text or canvas changes, so that snapshot must exist before any restore. Hover state
 * lives in m_updateInfo and press state in m_clickInfo, and the two are compared so the pressed
 * word keeps its clicked tint.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using TMPro;

using Grammarian.InputSystem;

namespace Grammarian.UI {
	public class InteractableText : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler {
		/// <summary>
		/// Colors passed to Tint for the hovered word and the pressed word; both default to white.
		/// </summary>
		public Color32 hoveredTint = Color.white;
		public Color32 clickedTint = Color.white;

		/// <summary>
		/// These hover events receive m_updateInfo. onEnter fires when the pointer reaches a word,
		/// onExit when it leaves one, and onHover every frame while the pointer is over the object,
		/// even between words.
		/// </summary>
		public TextEvent onHover;
		public TextEvent onEnter;
		public TextEvent onExit;
		public TextEvent onClick;
		public UnityEvent onEnable;
		public UnityEvent onDisable;

		public UnityEvent onPointerEnter;
		public UnityEvent onPointerExit;

		/// <summary>
		/// Raised with the word layout from GetTextChangeInfo when the camera is set up and
		/// whenever this object's text changes.
		/// </summary>
		public TextChangeEvent onTextChanged;

		private TextMeshProUGUI m_textMeshPro;
		private Canvas m_canvas;
		private Camera m_camera;
		private TextInfo m_updateInfo;
		private TextInfo m_clickInfo;

		private bool m_isHovering;
		private bool m_isClicking;

		/// <summary>
		/// Snapshot of the mesh data used to undo tints. It is refreshed on every text change of
		/// this object and whenever the canvas render mode or camera changes.
		/// </summary>
		private TMP_MeshInfo[] m_cachedMeshInfoVertexData;

		private RenderMode m_renderMode;

		/// <summary>
		/// A value of -1 means no word or character is under the pointer.
		/// </summary>
		private int m_wordIndex = -1;
		private int m_charIndex = -1;

		private RectTransform m_rectTransform;

		/// <summary>
		/// True once a parent Canvas has been found, either in Awake or later in LateUpdate.
		/// </summary>
		public bool IsInitialized { get { return m_canvas != null; } }

		private void Awake() {
			m_textMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
			m_canvas = gameObject.GetComponentInParent<Canvas>();

			m_updateInfo = new TextInfo();
			m_clickInfo = new TextInfo();

			m_updateInfo.Reset();
			m_clickInfo.Reset();

			m_rectTransform = GetComponent<RectTransform>();

			// Called here so the camera is known before the first hit test.
			InitCamera();
		}

		private void InitCamera() {
			if (m_canvas == null) {
				return;
			}

			m_renderMode = m_canvas.renderMode;
			// TextMeshPro hit tests need a null camera on Screen Space Overlay canvases; other
			// render modes use the canvas's world camera.
			m_camera = m_renderMode == RenderMode.ScreenSpaceOverlay ? null : m_canvas.worldCamera;

			onTextChanged?.Invoke(GetTextChangeInfo());
		}

		private void OnEnable() {
			TMPro_EventManager.TEXT_CHANGED_EVENT.Add(ON_TEXT_CHANGED);

			var data = new PointerEventData(EventSystem.current);
			// The functor ignores the handler it is given and calls this component's
			// OnPointerEnter. Enabling the object therefore puts it in the hovering state, and the
			// next LateUpdate hit test decides which word, if any, is under the mouse.
			ExecuteEvents.Execute<IPointerEnterHandler>(gameObject, data, (x, y) => OnPointerEnter((PointerEventData) y));

			onEnable?.Invoke();
		}

		private void OnDisable() {
			TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(ON_TEXT_CHANGED);
			onDisable?.Invoke();
		}

		/// <summary>
		/// TextMeshPro raises this event for every text object. Only changes to this object's text
		/// refresh the snapshot, and nothing runs until a canvas has been found.
		/// </summary>
		private void ON_TEXT_CHANGED(UnityEngine.Object obj) {
			if (m_canvas == null) {
				return;
			}

			if (obj == m_textMeshPro) {
				m_cachedMeshInfoVertexData = m_textMeshPro.textInfo.CopyMeshInfoVertexData();

				onTextChanged?.Invoke(GetTextChangeInfo());
			}
		}

		private void LateUpdate() {
			// Canvas が破棄されてるかを確認
			if (m_canvas == null) {
				// A missing canvas is looked up again and the rest of the frame is skipped, so hit
				// testing resumes on the next frame.
				m_canvas = GetComponentInParent<Canvas>();
				return;
			}

			// Canvas の状態を確認
			if (m_canvas.renderMode != m_renderMode || m_canvas.worldCamera != m_camera) {
				InitCamera();
				// The snapshot is retaken together with the camera so that later restores match
				// the current mesh.
				m_cachedMeshInfoVertexData = m_textMeshPro.textInfo.CopyMeshInfoVertexData();
			}

			if (m_isHovering) {
				// 文字判定
				int wordIndex = TMP_TextUtilities.FindIntersectingWord(m_textMeshPro, GrammarianInputManager.MouseState.screenPosition, m_camera);
				int charIndex = TMP_TextUtilities.FindIntersectingCharacter(m_textMeshPro, GrammarianInputManager.MouseState.screenPosition, m_camera, true);

				// 正しい位置かを確認
				if (charIndex != m_charIndex) {
					m_updateInfo.characterIndex = charIndex;
					// The character becomes a string by concatenation; an index of -1 (no
					// character) gives an empty string.
					m_updateInfo.character = charIndex < 0 ? "" : m_textMeshPro.textInfo.characterInfo[charIndex].character + "";

					m_charIndex = charIndex;
				}

				// 違う単語に移ったかを確認
				if (wordIndex != m_wordIndex) {
					// 違う単語に移る前に戻す
					if (m_wordIndex >= 0) {
						// クリック中に違う単語へ行くと例外が発生する為、対応
						if (m_clickInfo.wordIndex < 0 || m_wordIndex != m_clickInfo.wordIndex) {
							// The old word is restored unless it is the pressed word, which keeps
							// its clicked tint until OnPointerUp.
							RestoreWordVertices(m_wordIndex);
						}

						// At this point, m_updateInfo still holds the old word's index and range,
						// but its character fields already describe the new position.
						onExit?.Invoke(m_updateInfo);
					}

					// 単語を色付けする
					if (wordIndex >= 0) {
						// ホバー時の処理
						TMP_WordInfo wordInfo = m_textMeshPro.textInfo.wordInfo[wordIndex];

						m_updateInfo.firstIndex = wordInfo.firstCharacterIndex;
						m_updateInfo.characterLength = wordInfo.characterCount;
						m_updateInfo.word = wordInfo.GetWord();

						// クリック中だと色変更を飛ばす
						if (!m_isClicking || m_clickInfo.wordIndex != wordIndex) {
							// The word under a held press does not get the hover tint, so it keeps
							// the clicked tint.
							ApplyWordTint(wordIndex, hoveredTint);
						}

						onEnter?.Invoke(m_updateInfo);
					}

					m_updateInfo.wordIndex = wordIndex;

					m_wordIndex = wordIndex;
				}

				// ホバー時のイベント呼び出し
				onHover?.Invoke(m_updateInfo);
			} else {
				// 単語外処理
				if (m_wordIndex >= 0) {
					// クリック中に違う単語へ行くと例外が発生する為、対応
					if (!m_isClicking || m_wordIndex != m_clickInfo.wordIndex) {
						// Leaving the object restores the hovered word the same way, again sparing
						// the pressed word.
						RestoreWordVertices(m_wordIndex);
					}

					onExit?.Invoke(m_updateInfo);
				}

				// デフォルトの値に戻す
				m_wordIndex = -1;
				m_charIndex = -1;

				// Clearing the indices makes the next hover count as a change, so onEnter fires
				// again.
				m_updateInfo.Reset();
			}
		}

		public void OnPointerEnter(PointerEventData eventData) {
			m_isHovering = true;

			onPointerEnter?.Invoke();
		}

		public void OnPointerExit(PointerEventData eventData) {
			m_isHovering = false;

			onPointerExit?.Invoke();
		}

		public void OnPointerDown(PointerEventData eventData) {
			// クリック判定
			m_isClicking = m_isHovering;

			// 何かしらの単語をクリックした場合
			if (m_isClicking && m_updateInfo.wordIndex >= 0) {
				// A press records a word only while hovering one. The word is restored first so
				// the clicked tint is applied to the snapshot colors, not on top of the hover
				// tint.
				m_clickInfo = m_updateInfo;

				RestoreWordVertices(m_clickInfo.wordIndex);
				ApplyWordTint(m_clickInfo.wordIndex, clickedTint);
			}
		}

		public void OnPointerUp(PointerEventData eventData) {
			m_isClicking = false;

			// 単語を一つ前に戻す
			if (m_clickInfo.wordIndex >= 0) {
				// Restoring removes the clicked tint. If the pointer is still over that word, the
				// hover tint is applied again; otherwise the word stays plain.
				RestoreWordVertices(m_clickInfo.wordIndex);

				// ここでホバー中の単語を再度色付け処理
				if (m_clickInfo.wordIndex == m_updateInfo.wordIndex) {
					ApplyWordTint(m_clickInfo.wordIndex, hoveredTint);
				}

				m_clickInfo.Reset();
			}
		}

		public void OnPointerClick(PointerEventData eventData) {
			// 判定
			int wordIndex = TMP_TextUtilities.FindIntersectingWord(m_textMeshPro, GrammarianInputManager.MouseState.screenPosition, m_camera);
			int charIndex = TMP_TextUtilities.FindIntersectingCharacter(m_textMeshPro, GrammarianInputManager.MouseState.screenPosition, m_camera, true);

			// クリックイベント
			if (onClick != null && wordIndex >= 0) {
				// The word and character are found again from the current mouse position instead
				// of reusing the hover state, and clickPosition comes from the event data.
				var wordInfo = m_textMeshPro.textInfo.wordInfo[wordIndex];

				onClick.Invoke(new TextInfo {
					characterIndex = charIndex,
					character = charIndex < 0 ? "" : m_textMeshPro.textInfo.characterInfo[charIndex].character + "",
					wordIndex = wordIndex,
					firstIndex = wordInfo.firstCharacterIndex,
					characterLength = wordInfo.characterCount,
					word = wordInfo.GetWord(),

					clickPosition = eventData.position
				});
			}
		}

		private void ApplyWordTint(int wordIndex, Color32 color) {
			if (wordIndex < 0) {
				return;
			}

			TMP_WordInfo wordInfo = m_textMeshPro.textInfo.wordInfo[wordIndex];

			// Each character is a quad of four vertices starting at vertexIndex in its material's
			// mesh. All four vertices get the tinted version of the first vertex's current color.
			for (int i = 0; i < wordInfo.characterCount; i++) {
				int characterIndex = wordInfo.firstCharacterIndex + i;

				int materialIndex = m_textMeshPro.textInfo.characterInfo[characterIndex].materialReferenceIndex;
				int vertexIndex = m_textMeshPro.textInfo.characterInfo[characterIndex].vertexIndex;

				Color32[] vertexColors = m_textMeshPro.textInfo.meshInfo[materialIndex].colors32;
				Color32 srcColor = vertexColors[vertexIndex];

				Color32 newColor = srcColor.Tint(color);
				vertexColors[vertexIndex + 0] = newColor;
				vertexColors[vertexIndex + 1] = newColor;
				vertexColors[vertexIndex + 2] = newColor;
				vertexColors[vertexIndex + 3] = newColor;
			}

			// Pushes the modified arrays back to the rendered mesh.
			m_textMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
		}

		private void RestoreWordVertices(int wordIndex) {
			if (wordIndex < 0) {
				return;
			}

			TMP_WordInfo wordInfo = m_textMeshPro.textInfo.wordInfo[wordIndex];

			for (int i = 0; i < wordInfo.characterCount; i++) {
				int characterIndex = wordInfo.firstCharacterIndex + i;

				RestoreCachedVertexAttributes(characterIndex);
			}

			m_textMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
		}

		private void RestoreCachedVertexAttributes(int index) {
			// 範囲外アクセスの場合
			if (index == -1 || index > m_textMeshPro.textInfo.characterCount - 1) {
				return;
			}

			// Indices outside 0 to characterCount-1 return above. For a valid character, the
			// positions, colors, uv0 and uv2 of its quad are copied back from the snapshot.
			int materialIndex = m_textMeshPro.textInfo.characterInfo[index].materialReferenceIndex;
			int vertexIndex = m_textMeshPro.textInfo.characterInfo[index].vertexIndex;

			// 座標を戻す
			Vector3[] srcVertices = m_cachedMeshInfoVertexData[materialIndex].vertices;
			Vector3[] dstVertices = m_textMeshPro.textInfo.meshInfo[materialIndex].vertices;

			dstVertices[vertexIndex + 0] = srcVertices[vertexIndex + 0];
			dstVertices[vertexIndex + 1] = srcVertices[vertexIndex + 1];
			dstVertices[vertexIndex + 2] = srcVertices[vertexIndex + 2];
			dstVertices[vertexIndex + 3] = srcVertices[vertexIndex + 3];

			// 色を戻す
			Color32[] dstColors = m_textMeshPro.textInfo.meshInfo[materialIndex].colors32;
			Color32[] srcColors = m_cachedMeshInfoVertexData[materialIndex].colors32;

			dstColors[vertexIndex + 0] = srcColors[vertexIndex + 0];
			dstColors[vertexIndex + 1] = srcColors[vertexIndex + 1];
			dstColors[vertexIndex + 2] = srcColors[vertexIndex + 2];
			dstColors[vertexIndex + 3] = srcColors[vertexIndex + 3];

			// uv0 を戻す
			Vector2[] srcUv0 = m_cachedMeshInfoVertexData[materialIndex].uvs0;
			Vector2[] dstUv0 = m_textMeshPro.textInfo.meshInfo[materialIndex].uvs0;

			dstUv0[vertexIndex + 0] = srcUv0[vertexIndex + 0];
			dstUv0[vertexIndex + 1] = srcUv0[vertexIndex + 1];
			dstUv0[vertexIndex + 2] = srcUv0[vertexIndex + 2];
			dstUv0[vertexIndex + 3] = srcUv0[vertexIndex + 3];

			// uv2 を戻す
			Vector2[] srcUv2 = m_cachedMeshInfoVertexData[materialIndex].uvs2;
			Vector2[] dstUv2 = m_textMeshPro.textInfo.meshInfo[materialIndex].uvs2;

			dstUv2[vertexIndex + 0] = srcUv2[vertexIndex + 0];
			dstUv2[vertexIndex + 1] = srcUv2[vertexIndex + 1];
			dstUv2[vertexIndex + 2] = srcUv2[vertexIndex + 2];
			dstUv2[vertexIndex + 3] = srcUv2[vertexIndex + 3];


			// 座標を戻す
			int lastIndex = (srcVertices.Length / 4 - 1) * 4;

			// lastIndex is the start of the last whole quad in the snapshot array; for example, 40
			// vertices give (10 - 1) * 4 = 36. That quad is copied back too, on every character
			// restore.
			dstVertices[lastIndex + 0] = srcVertices[lastIndex + 0];
			dstVertices[lastIndex + 1] = srcVertices[lastIndex + 1];
			dstVertices[lastIndex + 2] = srcVertices[lastIndex + 2];
			dstVertices[lastIndex + 3] = srcVertices[lastIndex + 3];

			// 色を戻す
			srcColors = m_cachedMeshInfoVertexData[materialIndex].colors32;
			dstColors = m_textMeshPro.textInfo.meshInfo[materialIndex].colors32;

			dstColors[lastIndex + 0] = srcColors[lastIndex + 0];
			dstColors[lastIndex + 1] = srcColors[lastIndex + 1];
			dstColors[lastIndex + 2] = srcColors[lastIndex + 2];
			dstColors[lastIndex + 3] = srcColors[lastIndex + 3];

			// uv0 を戻す
			srcUv0 = m_cachedMeshInfoVertexData[materialIndex].uvs0;
			dstUv0 = m_textMeshPro.textInfo.meshInfo[materialIndex].uvs0;

			dstUv0[lastIndex + 0] = srcUv0[lastIndex + 0];
			dstUv0[lastIndex + 1] = srcUv0[lastIndex + 1];
			dstUv0[lastIndex + 2] = srcUv0[lastIndex + 2];
			dstUv0[lastIndex + 3] = srcUv0[lastIndex + 3];

			// uv2 を戻す
			srcUv2 = m_cachedMeshInfoVertexData[materialIndex].uvs2;
			dstUv2 = m_textMeshPro.textInfo.meshInfo[materialIndex].uvs2;

			dstUv2[lastIndex + 0] = srcUv2[lastIndex + 0];
			dstUv2[lastIndex + 1] = srcUv2[lastIndex + 1];
			dstUv2[lastIndex + 2] = srcUv2[lastIndex + 2];
			dstUv2[lastIndex + 3] = srcUv2[lastIndex + 3];

			m_textMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
		}

		public TextChangeEvent.Info GetTextChangeInfo() {
			// Builds one row per line: indexes holds each word's global index, and charIndexes
			// holds the index of its middle character.
			int[][] indexes = new int[m_textMeshPro.textInfo.lineCount][];
			int[][] charIndexes = new int[m_textMeshPro.textInfo.lineCount][];
			RectTransform d = GetComponent<RectTransform>();

			int wordIndex = 0;
			for (int line = 0; line < m_textMeshPro.textInfo.lineCount; ++line) {
				var lineInfo = m_textMeshPro.textInfo.lineInfo[line];

				indexes[line] = new int[lineInfo.wordCount];
				charIndexes[line] = new int[lineInfo.wordCount];

				for (int word = 0; word < lineInfo.wordCount; ++word) {
					// A running counter walks wordInfo in order, taking each line's wordCount
					// words in turn.
					var wordInfo = m_textMeshPro.textInfo.wordInfo[wordIndex];

					indexes[line][word] = wordIndex;
					// Finds the middle character by a truncated average; for example, characters 4
					// to 8 give 6, and 4 to 7 give 5.
					charIndexes[line][word] = (int) ((wordInfo.firstCharacterIndex + wordInfo.lastCharacterIndex) * 0.5f);

					if (m_camera != null) {
						Vector3 charPos = GetCharacterPosition(m_textMeshPro.textInfo.characterInfo[charIndexes[line][word]]);
						Vector3 scrPos = d.TransformPoint(charPos);
					}

					wordIndex++;
				}
			}

			return new TextChangeEvent.Info {
				indexes = indexes,
				charIndexes = charIndexes,
			};
		}

		public int GetNearestWordIndex(Vector2 screenPosition) {
			// Uses the same camera as the hit tests, so the result matches the current render
			// mode.
			return TMP_TextUtilities.FindNearestWord(m_textMeshPro, screenPosition, m_camera);
		}

		private Vector3 GetCharacterPosition(TMP_CharacterInfo characterInfo) {
			// Returns the centre of the character's box, in the text's local space.
			return (characterInfo.bottomLeft + characterInfo.topRight) * 0.5f;
		}

		public Vector2 GetScreenPosition(int wordIndex) {
			// Default result, returned when there is no camera or when the lookup below throws.
			Vector2 vec = transform.position;

			try {
				// The index is kept to the last word; with no words the lookup fails and the catch
				// below falls back to the object's position.
				int clamped = Mathf.Clamp(wordIndex, 0, m_textMeshPro.textInfo.wordCount - 1);
				var wordInfo = m_textMeshPro.textInfo.wordInfo[clamped];
				var pos = (int) ((wordInfo.firstCharacterIndex + wordInfo.lastCharacterIndex) * 0.5f);

				if (m_camera != null) {
					Vector3 charPos = GetCharacterPosition(m_textMeshPro.textInfo.characterInfo[pos]);
					Vector3 scrPos = m_rectTransform.TransformPoint(charPos);
					// The middle character's centre is taken from local to world space, then to
					// screen coordinates through the canvas camera.
					vec = m_camera.WorldToScreenPoint(scrPos);
				}
			} catch {
			}

			return vec;
		}
	}
}
