/*
 * Runs the player feedback form and opens the social links. OpenFeedback and OpenGrammarFeedback
 * reset and show the form. Awake fills the type dropdown from the bucket list, so dropdown index i
 * maps to bucket i. The send button checks that all four fields are filled, builds FeedbackData
 * and POSTs it as JSON with the API key header. The form is locked while the request runs, and a
 * success popup closes it.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;
using Grammarian.UI;

namespace Grammarian
{
    /// <summary>
    /// Serialized with JsonUtility, so these field names become the JSON keys of the POST body.
    /// </summary>
    [System.Serializable]
    public class FeedbackData
    {
        public string bucketId;
        public string title;
        public string description;
        public string platform;
    }

    /// <summary>
    /// User feedback handler.
    /// </summary>
    public class UIUserFeedback : MonoBehaviour
    {
        public enum FeedbackType
        {
            Feedback,
            GrammaticalError,
            BugReport,
            Improvement,
            Others
        }

        /// <summary>
        /// The name becomes the dropdown label and bucketId is what gets sent.
        /// </summary>
        [System.Serializable]
        public class FeedbackBucket
        {
            public string name;
            public FeedbackType type;
            public string bucketId;
        }

        [Header("Social Links")]
        [SerializeField] private string m_facebookLink;
        [SerializeField] private string m_twitterLink;
        [SerializeField] private string m_discordLink;

        [Header("Direct feedback links")]
        [SerializeField] private string m_feedbackPostLink;
        [SerializeField] private string m_apiKey;

        /// <summary>
        /// The order of this list defines the dropdown order; SendFeedback and
        /// RefreshFeedbackDropdown both index it by position.
        /// </summary>
        [SerializeField] private List<FeedbackBucket> m_feedbackBuckets = new List<FeedbackBucket>();

        [Header("Object ref")]
        [SerializeField] private CanvasGroup m_feedbackCanvasGroup;
        [SerializeField] private GameObject m_dimBlocker;
        [SerializeField] private TMP_Dropdown m_feedbackTypeDropdown;
        [SerializeField] private TMP_InputField m_nameInputField;
        [SerializeField] private TMP_InputField m_emailInputField;
        [SerializeField] private TMP_InputField m_subjectInputField;
        [SerializeField] private TMP_InputField m_descriptionInputField;
        [SerializeField] private Button m_sendButton;
        [SerializeField] private Button m_closeButton;

        [SerializeField] private Grammarian.UI.UIDim m_closeUIDim;

        [Header("Sounds")]
        [SerializeField] private AudioReferer m_feedbackSuccessConfirmSound;
        [SerializeField] private AudioReferer m_feedbackFailedConfirmSound;

        public void OpenFacebook()
        {
            Application.OpenURL(m_facebookLink);
        }

        public void OpenTwitter()
        {
            Application.OpenURL(m_twitterLink);
        }

        public void OpenDiscord()
        {
            Application.OpenURL(m_discordLink);
        }

        /// <summary>
        /// Clears every field, unlocks the type and subject, and picks the first bucket.
        /// </summary>
        public void OpenFeedback()
        {
            m_feedbackTypeDropdown.interactable = true;
            m_subjectInputField.interactable = true;
            m_feedbackTypeDropdown.value = 0;
            m_nameInputField.text = "";
            m_emailInputField.text = "";
            m_subjectInputField.text = "";
            m_descriptionInputField.text = "";

            gameObject.SetActive(true);
            m_feedbackCanvasGroup.interactable = true;
            m_dimBlocker.SetActive(false);
        }

        /// <summary>
        /// Locks the type and subject. Arguments "Essay", "3" and "7" give the subject
        /// "GrammarError[Essay_3_7]". The description keeps whatever text it already had.
        /// </summary>
        public void OpenGrammarFeedback(string documentType, string briefId, string docId)
        {
            m_feedbackTypeDropdown.interactable = false;
            m_nameInputField.text = "";
            m_emailInputField.text = "";
            m_subjectInputField.text = string.Format("GrammarError[{0}_{1}_{2}]", documentType, briefId, docId);
            m_subjectInputField.interactable = false;

            gameObject.SetActive(true);
            m_feedbackCanvasGroup.interactable = true;
            m_dimBlocker.SetActive(false);
            
            // Invoke finds the method by name string, so renaming RefreshFeedbackDropdown makes
            // this call silently do nothing.
            Invoke("RefreshFeedbackDropdown", Time.fixedDeltaTime * 3f);
        }

        /// <summary>
        /// Selects the second bucket, so the bucket list must keep the grammar bucket at index 1.
        /// </summary>
        private void RefreshFeedbackDropdown()
        {
            m_feedbackTypeDropdown.value = 1;
            m_feedbackTypeDropdown.RefreshShownValue();
        }

        /// <summary>
        /// A field counts as empty when it is null, empty or only whitespace; any empty field shows
        /// a popup and nothing is sent.
        /// </summary>
        private void SendFeedback()
        {
            //////
            /// Check for empty fields
            /// 
            bool emptyName = string.IsNullOrEmpty(m_nameInputField.text) || string.IsNullOrWhiteSpace(m_nameInputField.text);
            bool emptyEmail = string.IsNullOrEmpty(m_emailInputField.text) || string.IsNullOrWhiteSpace(m_emailInputField.text);
            bool emptySubject = string.IsNullOrEmpty(m_subjectInputField.text) || string.IsNullOrWhiteSpace(m_subjectInputField.text);
            bool emptyDescription = string.IsNullOrEmpty(m_descriptionInputField.text) || string.IsNullOrWhiteSpace(m_descriptionInputField.text);

            if (emptyName || emptyEmail || emptySubject || emptyDescription)
            {
                var player = CanvasPlayer.GetActiveObject();
                player.popupWindow.Show(PopupMessageAssets.Instance.feedbackEmptyFields, WindowPopup.ButtonType.OK);
                return;
            }

            //////
            /// Create feedback data
            /// 
            FeedbackData data = new FeedbackData();

            // The dropdown value indexes the bucket list directly, relying on Awake building the
            // options in list order.
            data.bucketId    = m_feedbackBuckets[m_feedbackTypeDropdown.value].bucketId;
            data.title       = m_subjectInputField.text;
            // The platform enum name and Application.version are joined with an underscore.
            data.platform    = string.Format("{0}_{1}", Application.platform.ToString(), Application.version);
            
            StringBuilder descriptionString = new StringBuilder();

            // The description starts with a blank line, then Name and Email lines, then another
            // blank line before the free text.
            descriptionString.AppendLine();
            descriptionString.Append("Name: ");
            descriptionString.AppendLine(m_nameInputField.text);
            
            descriptionString.Append("Email: ");
            descriptionString.AppendLine(m_emailInputField.text);

            descriptionString.AppendLine();
            descriptionString.AppendLine(m_descriptionInputField.text);

            data.description = descriptionString.ToString();

            StartCoroutine(IE_SendFeedback(data));
        }

        /// <summary>
        /// Locks the form and shows the blocker while the request is in flight. The request times
        /// out after 15 seconds and is disposed by the using block.
        /// </summary>
        private IEnumerator IE_SendFeedback(FeedbackData data)
        {
            m_feedbackCanvasGroup.interactable = false;
            m_dimBlocker.SetActive(true);

            string jsonData = JsonUtility.ToJson(data);
            Debug.Log(jsonData);
            var rawData = System.Text.Encoding.UTF8.GetBytes(jsonData);

            UnityEngine.Networking.DownloadHandlerBuffer dHandlerBuffer = new UnityEngine.Networking.DownloadHandlerBuffer();
            UnityEngine.Networking.UploadHandlerRaw uHandlerRaw = new UnityEngine.Networking.UploadHandlerRaw(rawData);
            uHandlerRaw.contentType = "application/json";

            using (UnityEngine.Networking.UnityWebRequest www = new UnityEngine.Networking.UnityWebRequest(m_feedbackPostLink, "POST", dHandlerBuffer, uHandlerRaw))
            {
                www.timeout = 15;
                www.SetRequestHeader("Api-key", m_apiKey);
                yield return www.SendWebRequest();

                var player = CanvasPlayer.GetActiveObject();

                if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    m_feedbackSuccessConfirmSound?.Play();

                    // Only success closes the form, through the popup's OK callback; after a
                    // failure the entries stay so the player can retry.
                    player.popupWindow.Show(PopupMessageAssets.Instance.feedbackSuccess, WindowPopup.ButtonType.OK, (WindowPopup.DialogResult dr) => Close());
                    Debug.Log($"Response: {www.downloadHandler.text}");
                }
                else
                {
                    m_feedbackFailedConfirmSound?.Play();

                    player.popupWindow.Show(PopupMessageAssets.Instance.feedbackFailure, WindowPopup.ButtonType.OK);

                    Debug.Log($"ERROR: {www.url}: {www.error}");
                }
            }

            // Runs after either outcome, unlocking the form again.
            m_feedbackCanvasGroup.interactable = true;
            m_dimBlocker.SetActive(false);
        }

        private void Close()
        {
            gameObject.SetActive(false);
        }

        
        /// <summary>
        /// Each reference is wired only when it is assigned. The dropdown options are rebuilt from
        /// the bucket names, with ClearOptions first, so the dropdown shows only the buckets.
        /// </summary>
        private void Awake()
        {
            if (m_sendButton)
            {
                m_sendButton.onClick.AddListener(SendFeedback);
            }
            if (m_closeButton)
            {
                m_closeButton.onClick.AddListener(Close);
            }
            if(m_closeUIDim)
            {
                m_closeUIDim.onBack.AddListener(() => Close());
            }
            if (m_feedbackTypeDropdown)
            {
                List<TMP_Dropdown.OptionData> dropdownOptions = new List<TMP_Dropdown.OptionData>();
                
                for(int i = 0; i < m_feedbackBuckets.Count; i++)
                {
                    dropdownOptions.Add(new TMP_Dropdown.OptionData(m_feedbackBuckets[i].name));
                }

                m_feedbackTypeDropdown.ClearOptions();
                m_feedbackTypeDropdown.options = dropdownOptions;
            }
        }

        private void Start()
        {

        }
    }
}
