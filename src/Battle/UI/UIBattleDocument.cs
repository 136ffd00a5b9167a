/*
 * Shared base for a battle document view. It caches scene services on Awake, and on Initialize
 * fills the header, avatar and objective from a GDocument. Progress is the number of answered
 * questions over the question count. Subclasses add question handling by overriding Answer and the
 * two question-list methods, whose base versions return Unknown and empty lists. Update reapplies
 * the font size whenever the global text-size mode changes, and the position helpers turn a word
 * index in the laid-out text into world or player-canvas positions.
 */
using System;
using System.Collections.Generic;
using Grammarian.Document;
using Grammarian.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Grammarian.Gameplay;
using Grammarian.Battle.Gameplay;

namespace Grammarian.Battle.UI
{
    public class UIBattleDocument : MonoBehaviour
    {
        // for visual highlighting and bot row
        public HighlightManager playerHighlight;
        public HighlightManager enemyHighlight;
        public EnemyCursor enemyCursor;

        // document UI information
        public AvaTest avatar;
        public TMP_Text tmpText;
        public TMP_Text objectiveText;
        public TMP_Text subjectText;
        public TMP_Text fromText;
        public TMP_Text toText;
        public Button briefingButton;
        public ScrollRect scrollRect;
        public UIDocument.UIType uiType;
        public Canvas Canvas { get; private set; }
        /// <summary>
        /// Answered share of the questions; 2 of 4 gives 0.5.
        /// </summary>
        public float Progress { get; private set; }
        public HoverHighlight2 WordHighlight { get { return m_wordHighlight; } }
        public GDocument Document { get { return m_doc; } }

        /// <summary>
        /// Set by Initialize; subclasses clamp it to the option count afterwards.
        /// </summary>
        protected int m_questionCount;

        protected BattleManager m_battleManager;
        protected CanvasPlayer m_playerCanvas;
        protected PlayerManager m_playerManager;
        protected GDocument m_doc;
        protected InteractableText m_interactableText;

        TextSettings.Mode m_sizeMode;
        HoverHighlight2 m_wordHighlight;

        protected virtual void Awake()
        {
            Canvas = GetComponent<Canvas>();
            m_playerCanvas = PersistentObject<CanvasPlayer>.GetActiveObject();
            m_playerManager = PersistentObject<PlayerManager>.GetActiveObject();
            m_battleManager = FindObjectOfType<BattleManager>();
            // Subclasses subscribe to this component's click event in their own Awake, after this
            // runs.
            m_interactableText = tmpText.GetComponent<InteractableText>();
            m_wordHighlight = GetComponent<HoverHighlight2>();
        }

        protected virtual void Start() { }

        public virtual void Initialize(GDocument gDoc, int questionCount)
        {
            m_doc = gDoc;
            m_questionCount = questionCount;
            UpdateObjective(0);
            // Names the object like "[Type_ID]Subject".
            name = String.Format("[{0}_{1}]{2}", m_doc.documentType.ToString(), m_doc.documentID, m_doc.subject);

            subjectText.text = m_doc.subject;
            fromText.text = String.Format("From\t: {0}", m_doc.from);
            toText.text = String.Format("To\t: {0}", m_doc.to);

            avatar.gender = m_doc.gender;
            // The sender string seeds the generated avatar.
            avatar.nameSeed = m_doc.from;
            avatar.GenerateAvatar();
        }

        protected void UpdateObjective(int progress)
        {
            Progress = (float)progress / m_questionCount;
            // With 2 of 4 done, shows the instruction followed by "(2/4)".
            objectiveText.text = String.Format("{0} ({1}/{2})", m_doc.instruction, progress, m_questionCount);
        }

        protected virtual void Update()
        {
            // Polls the shared setting each frame and applies the size only when the mode changes.
            if (m_sizeMode != TextSettings.Instance.data.mode)
            {
                m_sizeMode = TextSettings.Instance.data.mode;
                SetFontSize(TextSettings.Instance.GetFontSize(m_sizeMode));
            }
        }

        public virtual void SetFontSize(float fontSize)
        {
            tmpText.fontSize = fontSize;
        }

        /// <summary>
        /// Finds the centre of the word's box in text space, moves it to world space, then to
        /// screen space with the player canvas camera, and lets the player canvas map that screen
        /// point to its own world position.
        /// </summary>
        protected Vector3 GetWordPositionOfPlayerCanvas(TMP_Text text, int wordIndex)
        {
            try
            {
                TMP_WordInfo wInfo = text.textInfo.wordInfo[wordIndex];
                TMP_CharacterInfo cInfo1 = text.textInfo.characterInfo[wInfo.firstCharacterIndex];
                TMP_CharacterInfo cInfo2 = text.textInfo.characterInfo[wInfo.lastCharacterIndex];
                Vector3 pos = (cInfo1.bottomLeft + cInfo2.topRight) * 0.5f;
                Vector3 worldPos = tmpText.rectTransform.TransformPoint(pos);
                Vector3 screenPos = m_playerCanvas.Canvas.worldCamera.WorldToScreenPoint(worldPos);
                return m_playerCanvas.GetWorldPosition(screenPos);
            }
            catch { }
            // An index outside the text info throws and yields (-999, -999, -999).
            return Vector3.one * -999f;
        }

        public Vector3 GetWordWorldPosition(int wordIndex)
        {
            try
            {
                TMP_WordInfo wInfo = tmpText.textInfo.wordInfo[wordIndex];
                TMP_CharacterInfo cInfo1 = tmpText.textInfo.characterInfo[wInfo.firstCharacterIndex];
                TMP_CharacterInfo cInfo2 = tmpText.textInfo.characterInfo[wInfo.lastCharacterIndex];
                Vector3 pos = (cInfo1.bottomLeft + cInfo2.topRight) * 0.5f;
                return tmpText.rectTransform.TransformPoint(pos);
            }
            catch { }

            // Falls back to the document's own position when the word can't be read.
            return transform.position;
        }

        /// <summary>
        /// World-space corners of the text rect, lower-left and upper-right.
        /// </summary>
        public void GetWorldBoundary(out Vector3 min, out Vector3 max)
        {
            min = tmpText.rectTransform.TransformPoint(tmpText.rectTransform.rect.min);
            max = tmpText.rectTransform.TransformPoint(tmpText.rectTransform.rect.max);
        }

        public virtual AnswerFeedback Answer(IAnswerInfo answerInfo)
        {
            return AnswerFeedback.Unknown;
        }

        public virtual List<IQuestionInfo> GetUnansweredQuestions()
        {
            return new List<IQuestionInfo>();
        }

        public virtual List<IQuestionInfo> GetAllQuestions()
        {
            return new List<IQuestionInfo>();
        }
    }
}
