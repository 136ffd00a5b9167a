/*
 * Moves a word cursor through an InteractableText with controller actions. The cursor is a
 * row/column cell into the per-row word-index and character-index arrays taken from the text's
 * change info. Start waits for the input system, the input manager and the end of a frame, reads
 * this layout data, and only then sets m_initialized; until that point Enable and Disable only
 * record their flag. Each Update recomputes the mode from the dropdown, virtual-mouse use and
 * blocking UI, and on a change it swaps controller maps, input-module axes and pointer visibility.
 * In Document mode the direction actions move the cell, redraw the highlight, put the pointer on
 * it and scroll it into view.
 */
using System.Collections;
using System.Collections.Generic;
using Grammarian.Battle.Gameplay;
using Grammarian.Gameplay;
using Grammarian.InputSystem;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class HoverHighlight2 : MonoBehaviour
    {
        /// <summary>
        /// Inactive returns input to the default map with a visible pointer, Document drives the
        /// word cursor, and Dropdown routes UI navigation through the dropdown actions.
        /// </summary>
        enum Mode
        {
            Inactive,
            Document,
            Dropdown
        }

        enum Command
        {
            Left, Right,
            Up, Down
        }

        /// <summary>
        /// r indexes a row of m_wordIndexes and c a word within that row; FindCell uses (-1,-1) for
        /// not found.
        /// </summary>
        struct Cell
        {
            public int r;
            public int c;

            public Cell(int row, int column)
            {
                r = row;
                c = column;
            }
        }

        public InteractableText targetText;
        public HighlightManager highlight;

        [PlayerIdProperty(typeof(RewiredConsts.Player))]
        [SerializeField]
        private int m_playerID;
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        [SerializeField]
        private int m_leftAction;
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        [SerializeField]
        private int m_rightAction;
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        [SerializeField]
        private int m_upAction;
        [ActionIdProperty(typeof(RewiredConsts.Action))]
        [SerializeField]
        private int m_downAction;

        /// <summary>
        /// Becomes true only at the end of Start; before that, Update does nothing and Enable and
        /// Disable just store m_enabled.
        /// </summary>
        private bool m_initialized = false;
        private TextMeshProUGUI m_text;
        private Player m_player;
        private GrammarianInputManager m_inputManager;
        private bool m_enabled = true;
        /// <summary>
        /// Overwritten in Start with the first DropdownCT2 under the root object, inactive ones
        /// included.
        /// </summary>
        public DropdownCT2 m_dropdown;

        /// <summary>
        /// Per row, the text's word indices. m_charIndexes is read in parallel, with [r][c] holding
        /// the character index for the same word. Rows may be empty.
        /// </summary>
        private int[][] m_wordIndexes;
        private int[][] m_charIndexes;
        private Cell m_cell = new Cell(0, 0);
        private ScrollRect m_scrollRect;
        private RectTransform m_scrollRectTransform;
        /// <summary>
        /// The dropdown child that was selected when Dropdown mode was left, reselected when
        /// Dropdown mode is entered again.
        /// </summary>
        private GameObject m_lastSelectedGO;
        [SerializeField] private Mode m_mode = Mode.Document;
        /// <summary>
        /// While any of these is active in the hierarchy, Document mode is suppressed.
        /// </summary>
        private List<GameObject> m_blockingObjects = new List<GameObject>();

        private const string M_DEFAULT_MAP = "Default";
        private const string M_DOCUMENT_MAP = "Document_Map";
        private const string M_DROPDOWN_MAP = "Dropdown_Map";
        private const string M_DROPDOWN_VERTICAL = "Dropdown_Vertical";
        private const string M_DROPDOWN_HORIZONTAL = "Dropdown_Horizontal";
        private const string M_DROPDOWN_SUBMIT = "Dropdown_Submit";
        private const string M_DROPDOWN_CANCEL = "Dropdown_Cancel";

        IEnumerator Start()
        {
            m_initialized = false;

            while (!ReInput.isReady) yield return null;

            m_inputManager = PersistentObject<GrammarianInputManager>.GetActiveObject();
            // Polls once per frame until the persistent input manager exists.
            while (m_inputManager == null)
            {
                yield return null;
                m_inputManager = PersistentObject<GrammarianInputManager>.GetActiveObject();
            }
            m_text = targetText.GetComponent<TextMeshProUGUI>();
            m_player = ReInput.players.GetPlayer(m_playerID);

            // Lets the rest of the frame, including rendering, finish before layout and change
            // info are read.
            yield return new WaitForEndOfFrame();

            TextChangeEvent.Info info = targetText.GetTextChangeInfo();
            m_wordIndexes = info.indexes;
            m_charIndexes = info.charIndexes;
            // Gathered once here, so blocking UI created later is not included.
            m_blockingObjects = GetBlockingObjects();
            m_dropdown = transform.root.GetComponentInChildren<DropdownCT2>(true);
            m_scrollRect = targetText.GetComponentInParent<ScrollRect>();
            m_scrollRectTransform = m_scrollRect.GetComponent<RectTransform>();

            // m_mode already matches the current state here, so Update applies controller maps
            // only on the next mode change.
            m_mode = GetCurrentMode();
            
            AddListeners();

            m_initialized = true;
        }

        void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            targetText.onTextChanged.AddListener(OnTextChanged);
        }

        private void RemoveListeners()
        {
            try
            {
                targetText.onTextChanged.RemoveListener(OnTextChanged);
            }
            catch { }
        }

        /// <summary>
        /// Once initialized, applies the current mode at once and hides the pointer, redrawing the
        /// cursor unless the mode is Inactive.
        /// </summary>
        public void Enable()
        {
            m_enabled = true;
            if (!m_initialized) return;
            
            m_mode = GetCurrentMode();
            SetControllerMap(m_mode);

            m_inputManager?.UIPointer.SetPointerVisible(false);
            if (m_mode != Mode.Inactive) HighlightWord(m_cell);
        }

        /// <summary>
        /// Forces Inactive, restores the pointer and clears the highlight; after this, Update skips
        /// all work until Enable.
        /// </summary>
        public void Disable()
        {
            m_enabled = false;
            if (!m_initialized) return;
            
            m_mode = Mode.Inactive;
            SetControllerMap(m_mode);

            m_inputManager?.UIPointer.SetPointerVisible(true);
            highlight.ClearHighlights();
        }

        /// <summary>
        /// Collects panels from whichever scene managers exist; each manager that is absent adds
        /// nothing.
        /// </summary>
        private List<GameObject> GetBlockingObjects()
        {
            List<GameObject> blockingObjs = new List<GameObject>();

            CanvasGameplay canvasGameplay = FindObjectOfType<CanvasGameplay>();
            if (canvasGameplay != null)
            {
                blockingObjs.Add(canvasGameplay.briefingUI.gameObject);
                blockingObjs.Add(canvasGameplay.dialogUI.gameObject);
                blockingObjs.Add(canvasGameplay.procrastinationUI.gameObject);
                blockingObjs.Add(canvasGameplay.sleepDim.gameObject);
            }

            BattleManager battleManager = FindObjectOfType<BattleManager>();
            if (battleManager != null)
            {
                blockingObjs.Add(battleManager.BriefingUI.gameObject);
            }

            CanvasLvComplete canvasLvComplete = FindObjectOfType<CanvasLvComplete>();
            if (canvasLvComplete != null)
            {
                blockingObjs.Add(canvasLvComplete.scoreUI.gameObject);
                blockingObjs.Add(canvasLvComplete.reviewUI.gameObject);
            }

            CanvasPlayer canvasPlayer = PersistentObject<CanvasPlayer>.GetActiveObject();
            if (canvasPlayer != null)
            {
                blockingObjs.Add(canvasPlayer.popupWindow.gameObject);
                blockingObjs.Add(canvasPlayer.reminderWindow.gameObject);
            }

            return blockingObjs;
        }

        private void Update()
        {
            if (!m_initialized || !m_enabled) return;

            // Mode changes are handled before input, so a frame that switches to Document also
            // reads movement.
            Mode mode = GetCurrentMode();
            if (m_mode != mode)
            {
                m_mode = mode;
                SetControllerMap(m_mode);

                if (m_mode == Mode.Inactive)
                {
                    m_inputManager?.UIPointer.SetPointerVisible(true);
                    highlight.ClearHighlights();
                }
                else if (m_mode == Mode.Document)
                {
                    m_inputManager?.UIPointer.SetPointerVisible(false);
                    HighlightWord(m_cell);
                }
                else if (m_mode == Mode.Dropdown)
                {
                    m_inputManager?.UIPointer.SetPointerVisible(false);
                    // In Dropdown mode the cursor highlight stays only while the virtual mouse is
                    // in use.
                    if (GrammarianInputManager.UsingVirtualMouse)
                        HighlightWord(m_cell);
                    else highlight.ClearHighlights();
                }
            }

            if (m_mode == Mode.Document)
            {
                // Left wins over Right and Up over Down, but one horizontal and one vertical move
                // can both run in the same frame.
                if (m_player.GetButtonRepeating(m_leftAction))
                {
                    DoCommand(Command.Left);
                }
                else if (m_player.GetButtonRepeating(m_rightAction))
                {
                    DoCommand(Command.Right);
                }

                if (m_player.GetButtonRepeating(m_upAction))
                {
                    DoCommand(Command.Up);
                }
                else if (m_player.GetButtonRepeating(m_downAction))
                {
                    DoCommand(Command.Down);
                }

                // In Document mode the pointer and the scroll position follow the highlight every
                // frame.
                UpdatePointer();
                UpdateScroll();
            }
        }

        private void DoCommand(Command command)
        {
            m_cell = GetNearestWord(m_cell, command);
            HighlightWord(m_cell);
        }

        /// <summary>
        /// Takes the new layout and pulls the cursor back inside the new row and column bounds.
        /// </summary>
        private void OnTextChanged(TextChangeEvent.Info info)
        {
            m_wordIndexes = info.indexes;
            m_charIndexes = info.charIndexes;
            m_cell = ClampCell(m_cell);
        }

        /// <summary>
        /// Row-major linear search that returns the first cell holding the word index.
        /// </summary>
        private Cell FindCell(int wordIndex)
        {
            for (int i = 0; i < m_wordIndexes.Length; ++i)
            {
                for (int j = 0; j < m_wordIndexes[i].Length; ++j)
                {
                    if (m_wordIndexes[i][j] == wordIndex)
                    {
                        return new Cell(i, j);
                    }
                }
            }
            return new Cell(-1, -1);
        }

        /// <summary>
        /// Clamps the row into [0, rows-1] and then the column into that row. With 5 rows, (7,3)
        /// becomes row 4, and if row 4 has 2 words the result is (4,1).
        /// </summary>
        private Cell ClampCell(Cell cell)
        {
            int row = Mathf.Clamp(m_cell.r, 0, m_wordIndexes.Length - 1);
            return new Cell
            {
                r = row,
                c = Mathf.Clamp(m_cell.c, 0, m_wordIndexes[row].Length - 1)
            };
        }

        /// <summary>
        /// Returns the cell to move to; any exception leaves the cell unchanged. Up and Down go to
        /// the nearest non-empty row in that direction, or stay on the same row if there is none,
        /// and choose the column through GetNearestWordIndex and FindCell.
        /// </summary>
        private Cell GetNearestWord(Cell cell, Command command)
        {
            try
            {
                if (command == Command.Right)
                {
                    // At a line end, Right moves to the first word of the next non-empty row, and
                    // on the last row, or with only empty rows after, it stays on the last word.
                    if (cell.c >= m_wordIndexes[cell.r].Length - 1)
                    {
                        if (cell.r >= m_wordIndexes.Length - 1)
                        {
                            // On the last row, Right clamps to that row's last word.
                            return new Cell(m_wordIndexes.Length - 1, m_wordIndexes[m_wordIndexes.Length - 1].Length - 1);
                        }
                        int nextRow = GetNextRow(m_cell.r);
                        return nextRow == m_cell.r ? cell : new Cell(nextRow, 0);
                    }
                    else
                    {
                        return new Cell(cell.r, cell.c + 1);
                    }
                }
                else if (command == Command.Left)
                {
                    // At a line start, Left moves to the last word of the previous non-empty row; with
                    // only empty rows before, it stays on the first word.
                    if (cell.c <= 0)
                    {
                        if (cell.r <= 0)
                        {
                            return new Cell(0, 0);
                        }
                        else
                        {
                            int prevRow = GetPreviousRow(m_cell.r);
                            if (prevRow == m_cell.r) return cell;
                            return new Cell(prevRow, m_wordIndexes[prevRow].Length - 1);
                        }
                    }
                    else
                    {
                        return new Cell(cell.r, cell.c - 1);
                    }
                }
                else if (command == Command.Up)
                {
                    int targetLine = Mathf.Clamp(GetPreviousRow(m_cell.r), 0, m_wordIndexes.Length - 1);
                    int targetWordIndex = GetNearestWordIndex(cell, targetLine);
                    return FindCell(targetWordIndex);
                }
                else if (command == Command.Down)
                {
                    int targetLine = Mathf.Clamp(GetNextRow(m_cell.r), 0, m_wordIndexes.Length - 1);
                    int targetWordIndex = GetNearestWordIndex(cell, targetLine);
                    return FindCell(targetWordIndex);
                }
            }
            catch { }
            return cell;
        }

        /// <summary>
        /// Moves the current word's character offset from its line start onto the target line, then
        /// picks the target word whose character index is closest. With a current index of 47 on a
        /// line starting at 40, the offset is 7; on a target line starting at 60 the goal is 67,
        /// and words at 60, 64 and 70 give differences 7, 3 and 3, so 64 wins because only a
        /// strictly smaller difference replaces the choice. Row r is used as TextMeshPro line r.
        /// </summary>
        private int GetNearestWordIndex(Cell cell, int targetLine)
        {
            int desiredPosition = m_charIndexes[cell.r][cell.c] - m_text.textInfo.lineInfo[cell.r].firstCharacterIndex + m_text.textInfo.lineInfo[targetLine].firstCharacterIndex;

            float minDiff = Mathf.Infinity;
            int minDiffWordIndex = -1;
            for (int i = 0; i < m_charIndexes[targetLine].Length; ++i)
            {
                float posDiff = Mathf.Abs(desiredPosition - m_charIndexes[targetLine][i]);
                if (posDiff < minDiff)
                {
                    minDiffWordIndex = m_wordIndexes[targetLine][i];
                    minDiff = posDiff;
                }
            }

            // An empty target row keeps the current word.
            if (minDiffWordIndex < 0) return m_wordIndexes[cell.r][cell.c];
            else return minDiffWordIndex;
        }

        /// <summary>
        /// Returns the first later row that has words, or currentRow if none does or the arrays
        /// throw.
        /// </summary>
        private int GetNextRow(int currentRow)
        {
            try
            {
                for (int i = currentRow + 1; i < m_wordIndexes.Length; ++i)
                {
                    if (m_wordIndexes[i].Length > 0) 
                        return i;
                }
            }
            catch { }

            return currentRow;
        }

        /// <summary>
        /// Returns the nearest earlier row that has words, or currentRow if none does.
        /// </summary>
        private int GetPreviousRow(int currentRow)
        {
            try
            {
                for (int i = currentRow - 1; i >= 0; --i)
                {
                    if (m_wordIndexes[i].Length > 0) 
                        return i;
                }
            }
            catch { }

            return currentRow;
        }

        /// <summary>
        /// Replaces any highlight with the single word at the cell; an out-of-range cell prints the
        /// exception and leaves the highlight cleared.
        /// </summary>
        private void HighlightWord(Cell cell)
        {
            try
            {
                highlight.ClearHighlights();
                highlight.HighlightWord(m_wordIndexes[cell.r][cell.c]);
            }
            catch (System.Exception e)
            {
                print(e.ToString());
            }
        }

        private void DebugCell(Cell cell)
        {
            Debug.LogFormat("{0}, {1}", cell.r, cell.c);
        }

        /// <summary>
        /// An exception during the check counts as not blocked.
        /// </summary>
        private bool HasBlockingObject()
        {
            try
            {
                return m_blockingObjects.FindIndex(x => x.activeInHierarchy) >= 0;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Enables exactly one of the three maps. Inactive and Document empty the input module's
        /// axis and button names and store the selected dropdown child, while Dropdown sets the
        /// dropdown actions and restores that child once.
        /// </summary>
        private void SetControllerMap(Mode mode)
        {
            // Before the input system is ready, no maps or module settings change.
            if (!ReInput.isReady) return;
            
            switch (mode)
            {
                case Mode.Inactive:
                    m_player.controllers.maps.SetMapsEnabled(true, M_DEFAULT_MAP);
                    m_player.controllers.maps.SetMapsEnabled(false, M_DOCUMENT_MAP);
                    m_player.controllers.maps.SetMapsEnabled(false, M_DROPDOWN_MAP);
                    m_inputManager.InputModule.verticalAxis = "";
                    m_inputManager.InputModule.horizontalAxis = "";
                    m_inputManager.InputModule.submitButton = "";
                    m_inputManager.InputModule.cancelButton = "";

                    m_lastSelectedGO = GetSelectedDropdown();
                    break;
                case Mode.Document:
                    m_player.controllers.maps.SetMapsEnabled(false, M_DEFAULT_MAP);
                    m_player.controllers.maps.SetMapsEnabled(true, M_DOCUMENT_MAP);
                    m_player.controllers.maps.SetMapsEnabled(false, M_DROPDOWN_MAP);
                    m_inputManager.InputModule.verticalAxis = "";
                    m_inputManager.InputModule.horizontalAxis = "";
                    m_inputManager.InputModule.submitButton = "";
                    m_inputManager.InputModule.cancelButton = "";
                    
                    m_lastSelectedGO = GetSelectedDropdown();
                    break;
                case Mode.Dropdown:
                    m_player.controllers.maps.SetMapsEnabled(false, M_DEFAULT_MAP);
                    m_player.controllers.maps.SetMapsEnabled(false, M_DOCUMENT_MAP);
                    m_player.controllers.maps.SetMapsEnabled(true, M_DROPDOWN_MAP);
                    m_inputManager.InputModule.verticalAxis = M_DROPDOWN_VERTICAL;
                    m_inputManager.InputModule.horizontalAxis = M_DROPDOWN_HORIZONTAL;
                    m_inputManager.InputModule.submitButton = M_DROPDOWN_SUBMIT;
                    m_inputManager.InputModule.cancelButton = M_DROPDOWN_CANCEL;

                    if (m_lastSelectedGO != null)
                    {
                        EventSystem.current.SetSelectedGameObject(m_lastSelectedGO);
                        m_lastSelectedGO = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// After a single-word redraw, pool element 0 is the rectangle in use, because a refresh
        /// hides everything and GetHighlight takes the first inactive entry. The main camera turns
        /// its world position into the screen point for the pointer.
        /// </summary>
        private void UpdatePointer()
        {
            if (highlight.HighlightObjects != null && highlight.HighlightObjects.Count > 0 && highlight.HighlightObjects[0].gameObject.activeInHierarchy) 
                m_inputManager?.SetPointerPosition(Camera.main.WorldToScreenPoint(highlight.HighlightObjects[0].position));
        }

        /// <summary>
        /// Works in the scroll rect's local space and keeps one line height of margin. If yMax is
        /// 100, the highlight is at y 90 and the line is 20 high, then 110 exceeds 100, delta is
        /// 10, and the content's y drops by 10. If yMin is -100 and the highlight is at -95, delta
        /// is -15 and y rises by 15.
        /// </summary>
        private void UpdateScroll()
        {
            try
            {
                if (highlight.HighlightObjects != null && highlight.HighlightObjects.Count > 0)
                {
                    Vector3 localPos = m_scrollRectTransform.InverseTransformPoint(highlight.HighlightObjects[0].position);
                    float lineHeight = m_text.textInfo.lineInfo[m_cell.r].lineHeight;

                    if (localPos.y + lineHeight > m_scrollRectTransform.rect.yMax)
                    {
                        float delta = localPos.y - m_scrollRectTransform.rect.yMax + lineHeight;
                        Vector3 contentPos = m_scrollRect.content.anchoredPosition;
                        contentPos.y -= delta;
                        m_scrollRect.content.anchoredPosition = contentPos;
                    }
                    else if (localPos.y - lineHeight < m_scrollRectTransform.rect.yMin)
                    {
                        float delta = localPos.y - m_scrollRectTransform.rect.yMin - lineHeight;
                        Vector3 contentPos = m_scrollRect.content.anchoredPosition;
                        contentPos.y -= delta;
                        m_scrollRect.content.anchoredPosition = contentPos;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(e.ToString());
            }
        }

        /// <summary>
        /// An active dropdown comes first. Document needs the virtual mouse and no active blocking
        /// UI, and everything else is Inactive.
        /// </summary>
        private Mode GetCurrentMode()
        {
            if (m_dropdown != null && m_dropdown.gameObject.activeInHierarchy)
                return Mode.Dropdown;
            else if (GrammarianInputManager.UsingVirtualMouse && !HasBlockingObject())
                return Mode.Document;

            return Mode.Inactive;
        }

        /// <summary>
        /// Returns the current selection only when it lies inside the active dropdown; otherwise
        /// null, which overwrites the stored selection.
        /// </summary>
        private GameObject GetSelectedDropdown()
        {
            var selectedGO = EventSystem.current.currentSelectedGameObject;

            if (m_dropdown != null && m_dropdown.gameObject.activeInHierarchy && selectedGO != null &&
                selectedGO.transform.IsChildOf(m_dropdown.transform))
                return selectedGO;

            return null;
        }
    }
}
