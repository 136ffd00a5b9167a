/*
 * Draws highlight rectangles over ranges of words in a TextMeshPro text. Ranges are stored as
 * inclusive word-index pairs, and each public change rebuilds every rectangle through RefreshUI.
 * In Merged mode that gives one rectangle per line a range touches, and in Splitted mode one per
 * word. Rectangles come from a pool of prefab instances under this object: a refresh hides them
 * all, and GetHighlight reactivates or creates them as needed. LateUpdate redraws when the
 * rendered size changes and copies the text's position and scale onto this object so the
 * text-local coordinates apply in the right frame.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Grammarian.UI
{
    public class HighlightManager : MonoBehaviour
    {
        /// <summary>
        /// Merged joins the words of a range that share a line into one rectangle; Splitted gives
        /// every word its own rectangle.
        /// </summary>
        public enum Mode
        {
            Merged,
            Splitted
        }

        public TMP_Text tmpText;
        public RectTransform highlightPrefab;
        public Mode mode = Mode.Merged;

        /// <summary>
        /// Pool of instantiated rectangles; entries are only deactivated and reused, never
        /// destroyed here.
        /// </summary>
        private List<RectTransform> m_highlights;
        /// <summary>
        /// Inclusive ranges of indices into tmpText.textInfo.wordInfo; the add methods do not merge
        /// them, so entries may overlap or repeat.
        /// </summary>
        private List<WordInfo> m_wordInfo;
        /// <summary>
        /// Rendered size seen at the last check, compared in LateUpdate to detect a relayout.
        /// </summary>
        private Vector2 m_renderSize;

        /// <summary>
        /// The whole pool, inactive entries included, in creation order.
        /// </summary>
        public List<RectTransform> HighlightObjects => m_highlights;

        void Awake()
        {
            m_highlights = new List<RectTransform>();
            m_wordInfo = new List<WordInfo>();
        }

        void Start()
        {
            m_renderSize = new Vector2(tmpText.renderedWidth, tmpText.renderedHeight);
        }

        public void HighlightWord(int index)
        {
            // A single word is stored as a range with equal ends, e.g. index 3 becomes {3,3}.
            m_wordInfo.Add(new WordInfo { min = index, max = index });
            RefreshUI();
        }

        public void HighlightWords(int minIndex, int maxIndex)
        {
            m_wordInfo.Add(new WordInfo { min = minIndex, max = maxIndex });
            RefreshUI();
        }

        /// <summary>
        /// Subtracts an inclusive range from every stored range: fully covered ranges go, a removal
        /// strictly inside splits the range in two, and a partial overlap trims one end. With {2,8}
        /// stored, removing {4,5} leaves {2,3} and {6,8}, while removing {1,3} leaves {4,8}.
        /// </summary>
        public void RemoveHighlight(int minIndex, int maxIndex)
        {
            // Split pieces are collected here and appended after the loop so this pass does not
            // revisit them.
            List<WordInfo> newInfos = new List<WordInfo>();

            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (int i = m_wordInfo.Count - 1; i >= 0; --i)
            {
                WordInfo info = m_wordInfo[i];
                if (minIndex <= info.min && maxIndex >= info.max)
                {
                    m_wordInfo.RemoveAt(i);
                }
                else if (minIndex > info.min && maxIndex < info.max)
                {
                    newInfos.Add(new WordInfo { min = info.min, max = minIndex - 1 });
                    newInfos.Add(new WordInfo { min = maxIndex + 1, max = info.max });
                    m_wordInfo.RemoveAt(i);
                }
                else if (minIndex <= info.min && maxIndex >= info.min && maxIndex < info.max)
                {
                    info.min = maxIndex + 1;
                    m_wordInfo[i] = info;
                }
                else if (maxIndex >= info.max && minIndex <= info.max && minIndex > info.min)
                {
                    info.max = minIndex - 1;
                    m_wordInfo[i] = info;
                }
            }

            m_wordInfo.AddRange(newInfos);

            // Sorting by min makes the draw order follow the text order.
            m_wordInfo = (from entry in m_wordInfo
                          orderby entry.min
                          select entry).ToList();

            RefreshUI();
        }

        public void ClearHighlights()
        {
            // Replaces only the ranges; the pooled rectangles remain and are hidden by the
            // refresh.
            m_wordInfo = new List<WordInfo>();
            RefreshUI();
        }

        private void RefreshUI()
        {
            switch (mode)
            {
                case Mode.Merged: RefreshMergedUI(); break;
                case Mode.Splitted: RefreshSplittedUI(); break;
            }
        }

        private void RefreshMergedUI()
        {
            // With no text or prefab assigned, the refresh changes nothing, so rectangles already
            // shown stay visible.
            if (tmpText == null || highlightPrefab == null) return;

            // Everything is hidden first so GetHighlight hands back pooled rectangles from the
            // start of the list.
            foreach (RectTransform child in m_highlights) child.gameObject.SetActive(false);

            foreach (WordInfo info in m_wordInfo)
            {
                // One bounding box per line number for this range, so a range that wraps gets one
                // rectangle per line.
                Dictionary<int, PositionInfo> lineInfos = new Dictionary<int, PositionInfo>();

                for (int wordIndex = info.min; wordIndex <= info.max; ++wordIndex)
                {
                    // A word index beyond the current text throws; the empty catch skips only that
                    // word, and the rest of the range is still drawn.
                    try
                    {
                        TMP_WordInfo wordInfo = tmpText.textInfo.wordInfo[wordIndex];

                        for (int charIndex = wordInfo.firstCharacterIndex; charIndex <= wordInfo.lastCharacterIndex; ++charIndex)
                        {
                            TMP_CharacterInfo charInfo = tmpText.textInfo.characterInfo[charIndex];
                            TMP_LineInfo lineInfo = tmpText.textInfo.lineInfo[charInfo.lineNumber];

                            if (!lineInfos.ContainsKey(charInfo.lineNumber))
                                lineInfos.Add(charInfo.lineNumber, new PositionInfo { min = Vector2.positiveInfinity, max = Vector2.negativeInfinity });

                            PositionInfo posInfo = lineInfos[charInfo.lineNumber];
                            // X comes from the glyph edges, but Y comes from the line's descender
                            // and ascender, so every rectangle on a line has the same vertical
                            // extent.
                            posInfo.min.x = Mathf.Min(posInfo.min.x, charInfo.bottomLeft.x);
                            posInfo.min.y = Mathf.Min(posInfo.min.y, lineInfo.descender);
                            posInfo.max.x = Mathf.Max(posInfo.max.x, charInfo.topRight.x);
                            posInfo.max.y = Mathf.Max(posInfo.max.y, lineInfo.ascender);

                            lineInfos[charInfo.lineNumber] = posInfo;
                        }
                    }
                    catch { }
                }

                foreach (int lineNumber in lineInfos.Keys)
                {
                    RectTransform highlight = GetHighlight();
                    highlight.gameObject.SetActive(true);

                    // The centre of the box, e.g. min (10,-20) and max (50,5) give (30,-7.5), with
                    // a width of 40; the height is the line height, not the box height.
                    highlight.anchoredPosition = (lineInfos[lineNumber].min + lineInfos[lineNumber].max) * 0.5f;
                    highlight.sizeDelta = new Vector2(lineInfos[lineNumber].max.x - lineInfos[lineNumber].min.x, tmpText.textInfo.lineInfo[lineNumber].lineHeight);
                }
            }
        }

        private void RefreshSplittedUI()
        {
            if (tmpText == null || highlightPrefab == null) return;

            foreach (RectTransform child in m_highlights) child.gameObject.SetActive(false);

            foreach (WordInfo info in m_wordInfo)
            {
                for (int wordIndex = info.min; wordIndex <= info.max; ++wordIndex)
                {
                    try
                    {
                        TMP_WordInfo wordInfo = tmpText.textInfo.wordInfo[wordIndex];
                        // Bounds are reset for each word. The height is the largest line height
                        // among the lines the word's characters fall on.
                        PositionInfo posInfo = new PositionInfo { min = Vector2.positiveInfinity, max = Vector2.negativeInfinity };
                        float lineHeight = float.NegativeInfinity;

                        for (int charIndex = wordInfo.firstCharacterIndex; charIndex <= wordInfo.lastCharacterIndex; ++charIndex)
                        {
                            TMP_CharacterInfo charInfo = tmpText.textInfo.characterInfo[charIndex];
                            TMP_LineInfo lineInfo = tmpText.textInfo.lineInfo[charInfo.lineNumber];

                            posInfo.min.x = Mathf.Min(posInfo.min.x, charInfo.bottomLeft.x);
                            posInfo.min.y = Mathf.Min(posInfo.min.y, lineInfo.descender);
                            posInfo.max.x = Mathf.Max(posInfo.max.x, charInfo.topRight.x);
                            posInfo.max.y = Mathf.Max(posInfo.max.y, lineInfo.ascender);

                            lineHeight = Mathf.Max(lineHeight, lineInfo.lineHeight);
                        }

                        RectTransform highlight = GetHighlight();
                        highlight.gameObject.SetActive(true);

                        highlight.anchoredPosition = (posInfo.min + posInfo.max) * 0.5f;
                        highlight.sizeDelta = new Vector2(posInfo.max.x - posInfo.min.x, lineHeight);
                    }
                    catch { }
                }
            }
        }

        private RectTransform GetHighlight()
        {
            // Takes the first pooled entry whose own active flag is off.
            RectTransform highlight = m_highlights.Find(x => !x.gameObject.activeSelf);
            if (highlight == null)
            {
                // Parented under this object, whose position and scale LateUpdate keeps equal to
                // the text's.
                highlight = Instantiate(highlightPrefab, transform);
                m_highlights.Add(highlight);
            }
            return highlight;
        }

        private void LateUpdate()
        {
            if (tmpText == null) return;
            // Only a change in rendered size triggers a redraw here; a content change that keeps
            // the same size does not.
            if (tmpText.renderedWidth != m_renderSize.x || tmpText.renderedHeight != m_renderSize.y)
            {
                m_renderSize = new Vector2(tmpText.renderedWidth, tmpText.renderedHeight);
                RefreshUI();
            }

            transform.position = tmpText.transform.position;
            transform.localScale = tmpText.transform.localScale;
        }

        /// <summary>
        /// Inclusive range of word indices.
        /// </summary>
        struct WordInfo
        {
            public int min;
            public int max;
        }

        /// <summary>
        /// Axis-aligned bounds in the text's local coordinates.
        /// </summary>
        struct PositionInfo
        {
            public Vector2 min;
            public Vector2 max;
        }
    }
}
