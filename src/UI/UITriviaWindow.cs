/*
 * Window that shows a trivia message with a single OK button. The first call to InitializeEvent,
 * from Awake or any public method, wires the button and fills in the day's trivia once. Show does
 * nothing while trivia is disabled; otherwise it keeps a single finish callback and opens the
 * window. Close hides the window, then invokes and clears that callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Grammarian.UI
{
    public class UITriviaWindow : MonoBehaviour
    {
        [Header("Assets")]
        public TriviaAssets triviaAssets;

        [Header("Components")]
        [SerializeField]
        private TMP_Text messageText;
        [SerializeField]
        private Button   okButton;

        UnityEvent m_onFinish = new UnityEvent();

        /// <summary>
        /// Guards the one-time setup, since Awake, ShowNotificationButton and Show all call
        /// InitializeEvent.
        /// </summary>
        bool m_inited = false;

        private void Awake()
        {
            InitializeEvent();
        }

        void InitializeEvent()
        {
            if (m_inited == false)
            {
                okButton.onClick.AddListener(() => Close());

                if (triviaAssets.enable)
                {
                    messageText.text = triviaAssets.GetTriviaOfTheDay();
                }

                m_inited = true;
            }

        }

        public void ShowNotificationButton()
        {
            InitializeEvent();
        }

        public void Show()
        {
            Show(null);
        }

        public void Show(UnityAction onFinish)
        {
            if (triviaAssets.enable == false)
            {
                return;
            }

            InitializeEvent();

            okButton.gameObject.SetActive(true);

            // Any earlier callback is dropped, so only the latest caller is notified on close.
            m_onFinish.RemoveAllListeners();

            if (onFinish != null)
            {
                m_onFinish.AddListener(onFinish);
            }

            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
            // The callback runs after the window is hidden, so it can reopen the window without
            // that being undone.
            m_onFinish.Invoke();
            m_onFinish.RemoveAllListeners();
        }
    }
}
