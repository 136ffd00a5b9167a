/*
 * Builds and drives a briefing viewer: a scrollable index of topic buttons, where one topic at a
 * time shows its subtopic buttons directly beneath it, and a page area that shows the page-view
 * prefab of the selected entry. Initialize must run first, because it builds the id-to-prefab map
 * and the button dictionaries that Select, ExpandTopic and Show read. An entry is listed only if
 * its integer id is not above the one derived from maxBriefingID. Show also pauses the TimeManager
 * and Close restores its earlier enabled state, while a coroutine scrolls the index to the
 * selected entry after layout.
 */
#region Namespaces ----------------------------------------------------------

using Grammarian.Document;
using Grammarian.Gameplay;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Random = UnityEngine.Random;



#endregion ============================================================  ====



namespace Grammarian.UI
{
    public class UIBriefing : MonoBehaviour
    {
        #region Variables ---------------------------------------------------

        [Header("Assets")]
        public BriefingAssets assets;
        public Button         topicIndexPrefab;
        public Button         subtopicIndexPrefab;

        //---

        [Header("Components")]
        public string           maxBriefingID;
        public UIBriefingSelection selectionUI;
        public Button           closeButton;
        public RectTransform    indexParent;
        public RectTransform    pageviewParent;
        public ScrollRect       pageviewScroll;
        public ScrollRect       indexScroll;
        /// <summary>
        /// Page-view prefabs keyed by topic or subtopic id, built on each Initialize; topics and
        /// subtopics share one key space.
        /// </summary>
        private Dictionary<string, Transform> m_pageviewPrefabs;
        private Dictionary<string, Button> m_topicUIs;
        private Dictionary<string, Button> m_subtopicUIs;
        /// <summary>
        /// Label text of each listed subtopic entry, keyed like m_subtopicUIs and passed to the
        /// selection overlay.
        /// </summary>
        private Dictionary<string, string> m_captions;
        /// <summary>
        /// Topic whose subtopics were last shown through ExpandTopic; clicking that topic again
        /// does nothing.
        /// </summary>
        private string     m_expandedTopic;
        private Transform  m_pageView;
        /// <summary>
        /// TimeManager enabled state saved by Show and written back by Close.
        /// </summary>
        private bool m_timeState;

        //---

        
        #endregion ============================================================


        #region Methods
        //___________________________________________________________________________

        public void Initialize(string maxBriefingID)
        {
            // The prefab map must exist before Select runs below; Dictionary.Add throws if two
            // topics or subtopics share an id.
            InitializePageviewPrefabs();
            this.maxBriefingID = maxBriefingID;
            PopulateTopics(maxBriefingID);
            // If no topic is listed, or the first topic lists no subtopics, no page is selected.
            if(m_topicUIs.Count == 0) return;
            // Calls PopulateSubtopics directly, so m_expandedTopic is unchanged and a later click
            // on this first topic still runs ExpandTopic.
            PopulateSubtopics(m_topicUIs.First().Key);
            if(m_subtopicUIs.Count == 0) return;
            Select(m_subtopicUIs.First().Key);
        }

        private void InitializePageviewPrefabs()
        {
            m_pageviewPrefabs = new();
            foreach(var topic in assets.topics)
            {
                if(topic.pageView != null)
                {
                    m_pageviewPrefabs.Add(topic.id, topic.pageView);
                }
                foreach(var subtopic in topic.subtopics)
                {
                    if(subtopic.pageView != null)
                    {
                        m_pageviewPrefabs.Add(subtopic.id, subtopic.pageView);
                    }
                }
            }
        }

        private void PopulateTopics(string maxBriefingID)
        {
            // Buttons from a previous call are destroyed before the dictionary is replaced, so
            // repeated calls do not stack index entries.
            if(m_topicUIs != null) DestroyList(m_topicUIs.Values.ToList());
            int intId = StageInfo.Instance.GetIntID(maxBriefingID);
            // Clamped to StageInfo's highest integer id; PopulateSubtopics compares against the
            // unclamped value.
            intId = Mathf.Min(intId, StageInfo.Instance.GetMaxIntID());
            m_topicUIs = new();
            foreach(var topic in assets.topics)
            {
                // Stops at the first topic above the limit, so topics listed after it are skipped
                // even when their ids are lower; the list matches the limit only when assets are
                // in ascending id order.
                if(topic.GetIntID() > intId) return;
                InstantiateTopic(topic.id, topic.title);
            }
        }

        private void PopulateSubtopics(string topicID)
        {
            var foundTopic = assets.GetTopic(topicID);
            // Only topics that PopulateTopics listed can be expanded; otherwise the current
            // subtopic buttons and captions are kept.
            if(!foundTopic.HasValue || !m_topicUIs.ContainsKey(topicID)) return;
            if(m_subtopicUIs != null) DestroyList(m_subtopicUIs.Values.ToList());
            m_subtopicUIs = new();
            m_captions = new();
            var topic = foundTopic.Value;
            // New buttons are created at the end of indexParent and then moved just below their
            // topic button. Example: a topic at sibling index 2 puts its own entry (if it has a
            // page) at 3 and its subtopics at 4, 5 and so on.
            int offset = m_topicUIs[topicID].transform.GetSiblingIndex() + 1;
            if(topic.pageView != null)
            {
                // A topic with its own page view gets a selectable entry under its own id, listed
                // before its subtopics.
                InstantiateSubtopic(topic.id, topic.title);
                m_subtopicUIs[topicID].transform.SetSiblingIndex(offset);
                offset++;
            }
            int intId = StageInfo.Instance.GetIntID(maxBriefingID);

            foreach(var subtopic in topic.subtopics)
            {
                // Same early stop as in PopulateTopics: the first subtopic above the limit ends
                // the list.
                if(subtopic.GetIntID() > intId) return;
                InstantiateSubtopic(subtopic.id, subtopic.title);
                m_subtopicUIs[subtopic.id].transform.SetSiblingIndex(offset);
                offset++;
            }
        }

        private void InstantiateTopic(string id, string title)
        {
            var button = Instantiate(topicIndexPrefab, indexParent);
            // The label is the id, a period and the title; an empty id leaves only the title.
            button.GetComponentInChildren<TMP_Text>(true).text = string.Format("{0}. {1}", id, title);
            if(string.IsNullOrEmpty(id))
            {
                button.GetComponentInChildren<TMP_Text>(true).text = title;
            }
            // The lambda captures this button's id, so each click expands its own topic.
            button.onClick.AddListener(() => { ExpandTopic(id); });
            button.name = title;

            m_topicUIs.Add(id, button);
        }

        private void InstantiateSubtopic(string id, string title)
        {
            var button = Instantiate(subtopicIndexPrefab, indexParent);
            // Built once and used both as the button label and, through m_captions, as the
            // selection overlay text.
            string caption = string.Format("{0}. {1}", id, title);
            if(string.IsNullOrEmpty(id))
            {
                caption = title;
            }
            button.GetComponentInChildren<TMP_Text>(true).text = caption;
            button.onClick.AddListener(() => { Select(id); });
            button.name = title;

            // Both Add calls throw on an id repeated within one population.
            m_subtopicUIs.Add(id, button);
            m_captions.Add(id, caption);
        }

        protected void ExpandTopic(string topicID)
        {
            // Ignoring the already expanded topic keeps the current selection instead of jumping
            // back to its first subtopic.
            if(topicID == m_expandedTopic) return;
            PopulateSubtopics(topicID); 
            if(m_subtopicUIs.Count > 0)
            {
                Select(m_subtopicUIs.First().Key);
            }

            m_expandedTopic = topicID;
        }

        protected void Select(string id)
        {
            // An id not in the current list may belong to another topic; that topic's subtopics
            // are shown, but m_expandedTopic is not updated.
            if(!m_subtopicUIs.ContainsKey(id))
            {
                string topicID = assets.GetTopicID(id);
                if(!string.IsNullOrEmpty(topicID) && m_topicUIs.ContainsKey(topicID))
                {
                    // An id still absent after repopulating (e.g. locked) leaves the page as it is.
                    PopulateSubtopics(topicID);
                    if(!m_subtopicUIs.ContainsKey(id)) return;
                }
                else return;
            }

            // The previous page instance is destroyed before a new one is created, so at most one
            // lives under pageviewParent; an id without a prefab leaves the page area empty.
            if(m_pageView != null)
            {
                Destroy(m_pageView.gameObject);
            }
            if(m_pageviewPrefabs.ContainsKey(id))
            {
                m_pageView = Instantiate(m_pageviewPrefabs[id], pageviewParent);
            }
            // The overlay tracks the chosen button's RectTransform and shows its caption.
            selectionUI.Select(m_subtopicUIs[id].GetComponent<RectTransform>(), m_captions[id]);
            // Value 1 is the top for a bottom-to-top scrollbar, so each new page opens at its
            // start.
            pageviewScroll.verticalScrollbar.value = 1;
        }

        public void Show(string id)
        {
            // Activated before Select and the scroll snap, since a coroutine cannot start on an
            // inactive object.
            gameObject.SetActive(true);
            Select(id);

            var timeManager = PersistentObject<TimeManager>.GetActiveObject();
            // The prior state is kept so Close restores it instead of always re-enabling time.
            m_timeState = timeManager.enabled;
            timeManager.enabled = false;
            SnapIndexScroll(id);
        }

        public void Close()
        {
            gameObject.SetActive(false);
            var timeManager = PersistentObject<TimeManager>.GetActiveObject();
            timeManager.enabled = m_timeState;
        }

        private void SnapIndexScroll(string id)
        {
            // Skipped when a parent keeps this object inactive, as StartCoroutine fails there.
            if(!gameObject.activeInHierarchy) return;
            StartCoroutine(IE_SnapScroll(id));
        }

        private IEnumerator IE_SnapScroll(string id)
        {
            // Waits for the end of frame so new index buttons have their layout positions before
            // being measured.
            yield return new WaitForEndOfFrame();

            // Any exception, such as an id missing from m_subtopicUIs or an empty index, leaves
            // the index scroll unchanged.
            try
            {
                var topMost = indexParent.GetChild(0);
                var bottomMost = indexParent.GetChild(indexParent.childCount - 1);
                var target = m_subtopicUIs[id].transform;
                // Maps the target's height between the last and first index child to a scrollbar
                // value, 1 at the top. Example: top y 0, bottom y -900, target y -300 gives
                // (-900+300)/(-900-0) = 0.667.
                float ratio = (bottomMost.localPosition.y - target.localPosition.y) / 
                                (bottomMost.localPosition.y - topMost.localPosition.y);
                indexScroll.verticalScrollbar.value = ratio;
            }
            catch {}
        }

        private void DestroyList(List<Transform> objects)
        {
            // Walks backward, removing each entry from the passed list and destroying its
            // GameObject; callers pass a ToList copy, so the dictionaries are not changed while
            // read.
            for(int i = objects.Count - 1; i >= 0; i--)
            {
                var obj = objects[i].gameObject;
                objects.RemoveAt(i);
                Destroy(obj);
            }
        }

        /// <summary>
        /// Same as the Transform overload for components such as Button, destroying the GameObject
        /// each one sits on.
        /// </summary>
        private void DestroyList<T>(List<T> objects) where T : MonoBehaviour
        {
            for(int i = objects.Count - 1; i >= 0; i--)
            {
                var obj = objects[i].gameObject;
                objects.RemoveAt(i);
                Destroy(obj);
            }
        }


        #endregion ============================================================
    }
}
