// Stand-in for TextMeshPro (TMPro): setting text lays it out on a monospace grid (character width
// and line height from fontSize, wrapped at the rect width, rich-text tags not shown), fills
// textInfo (characters, words numbered as TextMeshPro numbers them, lines, mesh colours) and raises
// TEXT_CHANGED_EVENT; TMP_TextUtilities hit-tests that layout. Dropdown and input field keep their state;
// the dropdown's open list holds a selectable item per option that picks it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Stub types for the text component, its layout records, the global text event and the
    /// dropdown and input-field widgets. A layout pass runs Strip, then Wrap, then grid placement
    /// and CountWords. It replaces the arrays inside the reused textInfo object each time, so
    /// references into an earlier pass's arrays go stale. The text-changed event is raised after
    /// every layout, and again at frame end for each text enabled since the last frame.
    /// </summary>
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516, Justified = 528, BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Midline = 4610, Capline = 8706 }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
    [Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

    public class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset { }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int stringLength;
        public bool isVisible;
        public int lineNumber;
        public int pageNumber;
        public int vertexIndex;
        public int materialReferenceIndex;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight, origin;
        public float xAdvance, ascender, descender, baseLine, pointSize, scale, aspectRatio;
        public Color32 color;
        public FontStyles style;
        public TMP_FontAsset fontAsset;
    }

    public struct TMP_WordInfo
    {
        public TMP_Text textComponent;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public int characterCount;

        public string GetWord()
        {
            var sb = new StringBuilder();
            TMP_CharacterInfo[] chars = textComponent.textInfo.characterInfo;
            for (int i = firstCharacterIndex; i < lastCharacterIndex + 1; i++) sb.Append(chars[i].character);
            return sb.ToString();
        }
    }

    public struct Extents
    {
        public Vector2 min, max;
        public Extents(Vector2 min, Vector2 max) { this.min = min; this.max = max; }
    }

    public struct TMP_LineInfo
    {
        public int characterCount, visibleCharacterCount, spaceCount, wordCount;
        public int firstCharacterIndex, firstVisibleCharacterIndex, lastCharacterIndex, lastVisibleCharacterIndex;
        public float length, lineHeight, ascender, baseline, descender, maxAdvance, width;
        public TextAlignmentOptions alignment;
        public Extents lineExtents;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public int vertexCount;
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector4[] tangents;
        public Vector2[] uvs0;
        public Vector2[] uvs2;
        public Color32[] colors32;
        public int[] triangles;
        public Material material;

        internal TMP_MeshInfo Copy() => new TMP_MeshInfo
        {
            mesh = mesh, vertexCount = vertexCount, material = material,
            vertices = (Vector3[])vertices?.Clone(), normals = (Vector3[])normals?.Clone(), tangents = (Vector4[])tangents?.Clone(),
            uvs0 = (Vector2[])uvs0?.Clone(), uvs2 = (Vector2[])uvs2?.Clone(), colors32 = (Color32[])colors32?.Clone(), triangles = (int[])triangles?.Clone()
        };
    }

    public sealed class Mesh : UnityEngine.Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount, spriteCount, spaceCount, wordCount, linkCount, lineCount, pageCount, materialCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_WordInfo[] wordInfo = new TMP_WordInfo[16];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[2];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }

        public TMP_MeshInfo[] CopyMeshInfoVertexData() => meshInfo.Select(m => m.Copy()).ToArray();
    }

    /// <summary>The global text-changed event that TextMeshPro raises after each layout.</summary>
    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }

    public class FastAction<A>
    {
        readonly List<Action<A>> m_delegates = new List<Action<A>>();
        public void Add(Action<A> rhs) { if (!m_delegates.Contains(rhs)) m_delegates.Add(rhs); }
        public void Remove(Action<A> rhs) => m_delegates.Remove(rhs);
        public void Call(A a) { foreach (Action<A> d in m_delegates.ToList()) d(a); }
        internal void Clear() => m_delegates.Clear();
    }

    public static class TMPro_ExtensionMethods
    {
        public static Color32 Tint(this Color32 c1, Color32 c2) =>
            new Color32((byte)(c1.r / 255f * c2.r / 255f * 255), (byte)(c1.g / 255f * c2.g / 255f * 255), (byte)(c1.b / 255f * c2.b / 255f * 255), (byte)(c1.a / 255f * c2.a / 255f * 255));
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>Character advance and line metrics of the monospace grid, as fractions of fontSize.</summary>
        public const float CharWidth = 0.5f, Ascent = 0.8f, Descent = 0.2f, LineHeight = 1.2f;

        static readonly Regex s_tags = new Regex(@"<(/?)(b|i|u|s|sup|sub|color|alpha|size|mark|link|font|align|cspace|indent|line-height|line-indent|margin|margin-left|margin-right|mspace|noparse|nobr|page|pos|space|sprite|style|voffset|width|allcaps|smallcaps|uppercase|lowercase|br|gradient|material|rotate)(=[^>]*|\s[^>]*)?>", RegexOptions.IgnoreCase);

        protected string m_text = "";
        float m_fontSize = 36f;
        TMP_TextInfo m_textInfo;
        Color m_color = Color.white;
        bool m_dirty = true;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= "";
                if (value == m_text && !m_dirty) return;
                m_text = value;
                // Layout runs here at once, unlike TextMeshPro, which only marks the text dirty
                // and rebuilds it before the canvas renders, so its textInfo is stale until then
                // or until ForceMeshUpdate.
                ForceMeshUpdate();
            }
        }

        public TMP_TextInfo textInfo { get { if (m_textInfo == null) ForceMeshUpdate(); return m_textInfo; } }
        public float fontSize { get => m_fontSize; set { if (m_fontSize == value) return; m_fontSize = value; Relayout(); } }
        public TMP_FontAsset font { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }
        public float lineSpacing { get; set; }
        public override Color color { get => m_color; set { m_color = value; Relayout(); } }
        public float alpha { get => m_color.a; set => color = new Color(m_color.r, m_color.g, m_color.b, value); }
        public float renderedWidth { get; private set; }
        public float renderedHeight { get; private set; }
        public Vector2 GetRenderedValues() => new Vector2(renderedWidth, renderedHeight);
        /// <summary>
        /// onlyVisible is ignored here, unlike TextMeshPro, where it decides whether characters
        /// that are not shown count toward the size.
        /// </summary>
        public Vector2 GetRenderedValues(bool onlyVisible) => GetRenderedValues();
        public float preferredWidth => GetPreferredValues(m_text).x;
        public float preferredHeight => GetPreferredValues(m_text, rectTransform.rect.width, 0).y;
        public Bounds textBounds => new Bounds(new Vector3(rectTransform.rect.xMin + renderedWidth / 2, rectTransform.rect.yMax - renderedHeight / 2), new Vector3(renderedWidth, renderedHeight));
        public Bounds bounds => textBounds;
        public Mesh mesh { get; } = new Mesh();

        public Vector2 GetPreferredValues() => GetPreferredValues(m_text);
        public Vector2 GetPreferredValues(string t) => GetPreferredValues(t, float.PositiveInfinity, 0);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_text, width, height);
        public Vector2 GetPreferredValues(string t, float width, float height)
        {
            List<string> lines = Wrap(Strip(t ?? "").text, width);
            return new Vector2(lines.Count == 0 ? 0 : lines.Max(l => l.TrimEnd('\n').Length) * m_fontSize * CharWidth, lines.Count * m_fontSize * LineHeight);
        }

        public void SetText(string t) => text = t;
        /// <summary>
        /// Only the literal {0} is replaced, using float.ToString(); TextMeshPro also reads a
        /// decimal-place count written as {0:2}.
        /// </summary>
        public void SetText(string format, float arg0) => text = format.Replace("{0}", arg0.ToString());
        public void SetText(StringBuilder sb) => text = sb.ToString();

        public virtual void ForceMeshUpdate() => ForceMeshUpdate(false, false);
        public virtual void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false)
        {
            // Both flags are ignored here and layout runs even on an inactive object, unlike
            // TextMeshPro, which skips an inactive text unless ignoreActiveState is true.
            Layout();
            m_dirty = false;
            TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
        }

        void Relayout() { if (m_textInfo != null) ForceMeshUpdate(); }

        /// <summary>The mesh colours were written by the caller; nothing else to redo.</summary>
        public virtual void UpdateVertexData() { }
        public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
        /// <summary>
        /// These only set the flag that makes the next equal text assignment lay out again; nothing
        /// is scheduled, unlike Unity's Graphic, which registers the graphic for a canvas rebuild.
        /// </summary>
        public override void SetAllDirty() { m_dirty = true; }
        public override void SetVerticesDirty() { m_dirty = true; }

        protected override void OnEnable() { if (m_textInfo == null) ForceMeshUpdate(); s_toRender.Add(this); }

        /// <summary>An enabled text builds its mesh when the frame renders, which raises the text-changed event again.</summary>
        static readonly List<TMP_Text> s_toRender = new List<TMP_Text>();
        static TMP_Text()
        {
            Engine.OnFrameEnd += () =>
            {
                var texts = s_toRender.ToList();
                s_toRender.Clear();
                foreach (TMP_Text t in texts) if (Alive(t) && t.isActiveAndEnabled) TMPro_EventManager.TEXT_CHANGED_EVENT.Call(t);
            };
            Engine.ResetHooks += s_toRender.Clear;
        }

        // ---------------------------------------------------------------- layout

        struct Glyph { public char c; public int src; public Color32 color; }

        (string text, List<Glyph> glyphs) Strip(string source)
        {
            var glyphs = new List<Glyph>();
            var colors = new Stack<Color32>();
            Color32 baseColor = m_color;
            int i = 0;
            while (i < source.Length)
            {
                if (richText && source[i] == '<')
                {
                    Match m = s_tags.Match(source, i);
                    if (m.Success && m.Index == i)
                    {
                        string name = m.Groups[2].Value.ToLowerInvariant();
                        bool close = m.Groups[1].Value == "/";
                        if (name == "br") glyphs.Add(new Glyph { c = '\n', src = i, color = colors.Count > 0 ? colors.Peek() : baseColor });
                        else if (name == "color")
                        {
                            if (close) { if (colors.Count > 0) colors.Pop(); }
                            else if (ColorUtility.TryParseHtmlString(m.Groups[3].Value.TrimStart('=').Trim('"'), out Color c)) colors.Push(c);
                            else colors.Push(baseColor);
                        }
                        i += m.Length;
                        continue;
                    }
                }
                glyphs.Add(new Glyph { c = source[i], src = i, color = colors.Count > 0 ? colors.Peek() : baseColor });
                i++;
            }
            return (new string(glyphs.Select(g => g.c).ToArray()), glyphs);
        }

        /// <summary>Breaks into lines (each keeps its trailing space or linefeed), wrapping at the width.</summary>
        List<string> Wrap(string s, float width)
        {
            var lines = new List<string>();
            int maxCols = enableWordWrapping && width > 0 && !float.IsInfinity(width) ? Math.Max(1, (int)(width / (m_fontSize * CharWidth) + 1e-3f)) : int.MaxValue;
            var line = new StringBuilder();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '\n') { line.Append(c); lines.Add(line.ToString()); line.Clear(); i++; continue; }
                if (char.IsWhiteSpace(c)) { line.Append(c); i++; continue; }
                int j = i;
                while (j < s.Length && !char.IsWhiteSpace(s[j])) j++;
                string word = s.Substring(i, j - i);
                int visibleLen = line.ToString().TrimEnd(' ', '\t').Length;
                if (line.Length > 0 && visibleLen > 0 && line.Length + word.Length > maxCols)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                while (word.Length > maxCols && line.Length == 0)
                {
                    lines.Add(word.Substring(0, maxCols));
                    word = word.Substring(maxCols);
                }
                line.Append(word);
                i = j;
            }
            if (line.Length > 0 || lines.Count == 0 || s.EndsWith("\n")) lines.Add(line.ToString());
            return lines;
        }

        void Layout()
        {
            var info = m_textInfo ?? new TMP_TextInfo(this);
            m_textInfo = info;
            info.textComponent = this;
            var (plain, glyphs) = Strip(m_text);
            Rect rect = rectTransform.rect;
            Vector4 mg = margin;
            float width = rect.width - mg.x - mg.z;
            List<string> lines = plain.Length == 0 ? new List<string>() : Wrap(plain, width);

            float cw = m_fontSize * CharWidth, lh = m_fontSize * LineHeight, asc = m_fontSize * Ascent, desc = -m_fontSize * Descent;
            int n = plain.Length;
            info.characterCount = n;
            info.characterInfo = new TMP_CharacterInfo[Math.Max(8, n + 1)];
            info.lineCount = lines.Count;
            info.lineInfo = new TMP_LineInfo[Math.Max(2, lines.Count + 1)];
            info.pageCount = 1;
            info.spaceCount = 0;
            info.materialCount = 1;

            float left = rect.xMin + mg.x, top = rect.yMax - mg.y;
            int ci = 0, visible = 0;
            float maxRight = 0;
            for (int l = 0; l < lines.Count; l++)
            {
                float baseline = top - asc - l * lh;
                var li = new TMP_LineInfo { firstCharacterIndex = ci, firstVisibleCharacterIndex = -1, lastVisibleCharacterIndex = -1, ascender = baseline + asc, descender = baseline + desc, baseline = baseline, lineHeight = lh, width = width, alignment = alignment };
                for (int col = 0; col < lines[l].Length; col++, ci++)
                {
                    char c = plain[ci];
                    bool vis = !char.IsWhiteSpace(c) && !char.IsControl(c);
                    // Every line starts at the left edge whatever alignment says, and lineSpacing
                    // and case styles such as UpperCase change nothing here, unlike TextMeshPro,
                    // which offsets lines by alignment and spacing and applies those styles.
                    float x = left + col * cw;
                    var ch = new TMP_CharacterInfo
                    {
                        character = c, index = glyphs[ci].src, stringLength = 1, isVisible = vis, lineNumber = l, pageNumber = 0,
                        materialReferenceIndex = 0, vertexIndex = vis ? visible * 4 : 0, color = glyphs[ci].color, pointSize = m_fontSize, scale = 1, aspectRatio = 1,
                        origin = new Vector3(x, baseline), baseLine = baseline, ascender = baseline + asc, descender = baseline + desc, xAdvance = x + cw,
                        bottomLeft = new Vector3(x, baseline + desc), topLeft = new Vector3(x, baseline + asc), topRight = new Vector3(x + cw, baseline + asc), bottomRight = new Vector3(x + cw, baseline + desc),
                        fontAsset = font, style = fontStyle
                    };
                    info.characterInfo[ci] = ch;
                    if (char.IsWhiteSpace(c)) info.spaceCount++;
                    if (vis)
                    {
                        visible++;
                        li.visibleCharacterCount++;
                        if (li.firstVisibleCharacterIndex < 0) li.firstVisibleCharacterIndex = ci;
                        li.lastVisibleCharacterIndex = ci;
                        maxRight = Math.Max(maxRight, (col + 1) * cw);
                    }
                }
                li.lastCharacterIndex = ci - 1;
                li.characterCount = lines[l].Length;
                li.length = lines[l].TrimEnd().Length * cw;
                li.maxAdvance = li.length;
                li.lineExtents = new Extents(new Vector2(left, baseline + desc), new Vector2(left + li.length, baseline + asc));
                if (li.firstVisibleCharacterIndex < 0) li.firstVisibleCharacterIndex = li.firstCharacterIndex;
                if (li.lastVisibleCharacterIndex < 0) li.lastVisibleCharacterIndex = li.lastCharacterIndex;
                info.lineInfo[l] = li;
            }
            renderedWidth = maxRight;
            renderedHeight = lines.Count * lh;

            CountWords(info);

            int verts = Math.Max(4, (visible + 1) * 4);
            var mesh = new TMP_MeshInfo { vertexCount = visible * 4, vertices = new Vector3[verts], colors32 = new Color32[verts], uvs0 = new Vector2[verts], uvs2 = new Vector2[verts], normals = new Vector3[verts], tangents = new Vector4[verts], triangles = new int[verts / 4 * 6], mesh = this.mesh };
            for (int i = 0; i < n; i++)
            {
                TMP_CharacterInfo ch = info.characterInfo[i];
                if (!ch.isVisible) continue;
                int v = ch.vertexIndex;
                mesh.vertices[v] = ch.bottomLeft; mesh.vertices[v + 1] = ch.topLeft; mesh.vertices[v + 2] = ch.topRight; mesh.vertices[v + 3] = ch.bottomRight;
                for (int k = 0; k < 4; k++) mesh.colors32[v + k] = ch.color;
                mesh.uvs0[v] = new Vector2(0, 0); mesh.uvs0[v + 1] = new Vector2(0, 1); mesh.uvs0[v + 2] = new Vector2(1, 1); mesh.uvs0[v + 3] = new Vector2(1, 0);
            }
            info.meshInfo = new[] { mesh };
        }

        static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '-' || c == '\u00AD' || c == '\u2010' || c == '\u2011';

        /// <summary>TextMeshPro's word rule, including its in-word apostrophe and its leading empty word.</summary>
        void CountWords(TMP_TextInfo info)
        {
            var words = new List<TMP_WordInfo>();
            int n = info.characterCount;
            bool inWord = false;
            int first = 0;
            for (int i = 0; i < n; i++)
            {
                char c = info.characterInfo[i].character;
                if (IsWordChar(c))
                {
                    if (!inWord) { inWord = true; first = i; }
                    if (inWord && i == n - 1) Add(words, info, first, i);
                }
                else if (inWord || (i == 0 && (!char.IsPunctuation(c) || char.IsWhiteSpace(c) || c == '\u200B' || i == n - 1)))
                {
                    if (i > 0 && i < n - 1 && (c == '\'' || c == '\u2019') && char.IsLetterOrDigit(info.characterInfo[i - 1].character) && char.IsLetterOrDigit(info.characterInfo[i + 1].character))
                        continue;
                    int last = i == n - 1 && char.IsLetterOrDigit(c) ? i : i - 1;
                    inWord = false;
                    Add(words, info, first, last);
                }
            }
            info.wordCount = words.Count;
            info.wordInfo = words.Concat(Enumerable.Repeat(new TMP_WordInfo { textComponent = this }, Math.Max(1, 16 - words.Count))).ToArray();
        }

        void Add(List<TMP_WordInfo> words, TMP_TextInfo info, int first, int last)
        {
            words.Add(new TMP_WordInfo { textComponent = this, firstCharacterIndex = first, lastCharacterIndex = last, characterCount = last - first + 1 });
            if (first >= 0 && first < info.characterCount)
            {
                int line = info.characterInfo[Math.Max(0, Math.Min(last, info.characterCount - 1))].lineNumber;
                info.lineInfo[line].wordCount++;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        public override bool Raycast(Vector2 sp, Camera eventCamera) => raycastTarget;
    }

    /// <summary>The world-space text component (same layout).</summary>
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    /// <summary>Hit tests against the grid layout; the point is taken from the screen into the text's local space.</summary>
    public static class TMP_TextUtilities
    {
        static Vector3 ToLocal(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector3 world = camera != null ? camera.ScreenToWorldPoint(position) : position;
            return text.rectTransform.InverseTransformPoint(world);
        }

        static bool Inside(Vector3 p, float x0, float x1, float y0, float y1) => p.x >= x0 && p.x <= x1 && p.y >= y0 && p.y <= y1;

        public static int FindIntersectingWord(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector3 p = ToLocal(text, position, camera);
            TMP_TextInfo info = text.textInfo;
            for (int w = 0; w < info.wordCount; w++)
            {
                TMP_WordInfo wi = info.wordInfo[w];
                for (int k = 0; k < wi.characterCount; k++)
                {
                    int ci = wi.firstCharacterIndex + k;
                    if (ci < 0 || ci >= info.characterCount) continue;
                    TMP_CharacterInfo c = info.characterInfo[ci];
                    if (c.isVisible && Inside(p, c.bottomLeft.x, c.topRight.x, c.descender, c.ascender)) return w;
                }
            }
            return -1;
        }

        public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly)
        {
            Vector3 p = ToLocal(text, position, camera);
            TMP_TextInfo info = text.textInfo;
            for (int i = 0; i < info.characterCount; i++)
            {
                TMP_CharacterInfo c = info.characterInfo[i];
                if (visibleOnly && !c.isVisible) continue;
                if (Inside(p, c.bottomLeft.x, c.topRight.x, c.descender, c.ascender)) return i;
            }
            return -1;
        }

        public static int FindNearestWord(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector3 p = ToLocal(text, position, camera);
            TMP_TextInfo info = text.textInfo;
            int best = -1;
            float bestDist = float.PositiveInfinity;
            for (int w = 0; w < info.wordCount; w++)
            {
                TMP_WordInfo wi = info.wordInfo[w];
                if (wi.characterCount <= 0) continue;
                TMP_CharacterInfo a = info.characterInfo[wi.firstCharacterIndex], b = info.characterInfo[wi.lastCharacterIndex];
                float dx = Math.Max(0, Math.Max(a.bottomLeft.x - p.x, p.x - b.topRight.x));
                float dy = Math.Max(0, Math.Max(a.descender - p.y, p.y - a.ascender));
                float d = dx * dx + dy * dy;
                if (d < bestDist) { bestDist = d; best = w; }
            }
            return best;
        }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        List<OptionData> m_options = new List<OptionData>();
        int m_value;
        bool m_shown;

        public RectTransform template { get; set; }
        public TMP_Text captionText { get; set; }
        public Image captionImage { get; set; }
        public TMP_Text itemText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public float alphaFadeSpeed { get; set; } = 0.15f;
        /// <summary>Whether the option list is open (Show/Hide).</summary>
        public bool IsExpanded => m_shown;

        public List<OptionData> options { get => m_options; set { m_options = value ?? new List<OptionData>(); RefreshShownValue(); } }

        public int value { get => m_value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int v, bool notify)
        {
            if (Application.isPlaying && (v == m_value || m_options.Count == 0)) return;
            m_value = Mathf.Clamp(v, 0, m_options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_value);
        }

        public void RefreshShownValue()
        {
            OptionData d = m_options.Count > 0 && m_value >= 0 && m_value < m_options.Count ? m_options[m_value] : null;
            if (captionText != null) captionText.text = d?.text ?? "";
            if (captionImage != null) captionImage.sprite = d?.image;
        }

        public void AddOptions(List<OptionData> list) { m_options.AddRange(list); RefreshShownValue(); }
        public void AddOptions(List<string> list) { m_options.AddRange(list.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<Sprite> list) { m_options.AddRange(list.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void ClearOptions() { m_options.Clear(); m_value = 0; RefreshShownValue(); }

        GameObject m_list;
        Coroutine m_destroyRoutine;

        /// <summary>The open list: a copy of the template (which gets a Canvas as TextMeshPro gives it).</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_list != null) return;
            if (template != null && template.GetComponent<Canvas>() == null) template.gameObject.AddComponent<Canvas>();
            if (template != null)
            {
                m_list = CreateDropdownList(template.gameObject);
                m_list.name = "Dropdown List";
                m_list.transform.SetParent(template.parent, false);
                m_list.SetActive(true);
                // One labelled item per option, as TextMeshPro lays them out in the list's content: a
                // toggle that picks its option, on for the current value, which is selected.
                Transform content = m_list.GetComponent<ScrollRect>()?.content ?? m_list.transform;
                for (int i = 0; i < m_options.Count; i++)
                {
                    var item = new GameObject("Item " + i + ": " + m_options[i].text);
                    item.transform.SetParent(content, false);
                    item.AddComponent<TextMeshProUGUI>().text = m_options[i].text;
                    var toggle = item.AddComponent<Toggle>();
                    toggle.SetIsOnWithoutNotify(i == m_value);
                    int index = i;
                    toggle.onValueChanged.AddListener(_ => Pick(index));
                    item.AddComponent<DropdownItem>().dropdown = this;
                    if (i == m_value) EventSystem.current?.SetSelectedGameObject(item);
                }
            }
            m_shown = true;
            OnShown?.Invoke(this);
        }

        protected virtual GameObject CreateDropdownList(GameObject template) => Instantiate(template);
        protected virtual void DestroyDropdownList(GameObject dropdownList) => Destroy(dropdownList);

        /// <summary>The list is destroyed after its fade (alphaFadeSpeed, real time).</summary>
        public void Hide()
        {
            m_shown = false;
            if (m_list == null) return;
            if (IsActive() && m_destroyRoutine == null) m_destroyRoutine = StartCoroutine(DelayedDestroy(alphaFadeSpeed));
            else ImmediateDestroy();
        }

        System.Collections.IEnumerator DelayedDestroy(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            ImmediateDestroy();
        }

        void ImmediateDestroy()
        {
            if (m_list != null) DestroyDropdownList(m_list);
            m_list = null;
            m_destroyRoutine = null;
        }

        /// <summary>Picks option index of the open list and closes it (what its item does; the host's pick).</summary>
        public void Pick(int index)
        {
            if (!m_shown) return;
            value = index;
            Hide();
        }

        /// <summary>An item of the open list: Cancel on it closes the list.</summary>
        protected internal class DropdownItem : MonoBehaviour, ICancelHandler
        {
            internal TMP_Dropdown dropdown;
            public virtual void OnCancel(BaseEventData eventData) => dropdown.Hide();
        }

        /// <summary>Dropdowns that opened their list (the host picks from the latest).</summary>
        public static event Action<TMP_Dropdown> OnShown;

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        protected override void OnDisable() { m_shown = false; ImmediateDestroy(); }
        protected override void Start() => RefreshShownValue();
    }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }

        string m_text = "";
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public float pointSize { get; set; } = 14f;

        public string text { get => m_text; set => SetText(value, true); }

        void SetText(string value, bool notify)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            // Only integer filtering is applied here, unlike TextMeshPro, which also checks each
            // character against the other validation kinds such as Decimal, Alphanumeric or
            // EmailAddress.
            if (contentType == ContentType.IntegerNumber || characterValidation == CharacterValidation.Integer)
                value = new string(value.Where((c, i) => char.IsDigit(c) || (i == 0 && c == '-')).ToArray());
            if (m_text == value) return;
            m_text = value;
            if (textComponent != null) textComponent.text = value;
            if (notify) onValueChanged.Invoke(value);
        }

        /// <summary>
        /// Focus is set at once here, unlike TextMeshPro, which activates the field on its next
        /// update, so isFocused is still false right after this call there.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { if (isFocused) { isFocused = false; onEndEdit.Invoke(m_text); } }
        public override void Select() { base.Select(); isFocused = true; onSelect.Invoke(m_text); }

        /// <summary>Host: typing the text and leaving the field (end of edit), as a player would.</summary>
        public void Type(string value)
        {
            if (!IsInteractable() || readOnly) return;
            isFocused = true;
            text = value;
            isFocused = false;
            onEndEdit.Invoke(m_text);
        }

        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (isFocused) { onSubmit.Invoke(m_text); DeactivateInputField(); } else ActivateInputField(); }
    }
}
