/*
 * Modal message window with OK or Yes/No buttons, an optional icon and an optional banner. Show
 * fills in the text, picks buttons and icon, keeps one finish callback, pauses the active
 * TimeManager and opens the window. Each button calls Close with its result, which restores the
 * clock's saved flag, hides the window and then invokes the callback. Button listeners are created
 * on the first Show.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace Grammarian.UI
{
    public class WindowPopup : MonoBehaviour
    {
        /// <summary>
        /// A concrete subclass so the event with a DialogResult argument can be created and used as
        /// a field.
        /// </summary>
        public class OnFinishEvent : UnityEvent<DialogResult> { }
        
        public enum ButtonType { OK, YesNo }
        public enum DialogResult { OK, Yes, No }
        public enum IconType { None, Money, Promote, Sad, Happy, Time, Apartment, Demote }

        [Header("Assets")]
        public Sprite moneySprite;
        public Sprite apartmentSprite;
        public Sprite promoteSprite;
        public Sprite sadSprite;
        public Sprite happySprite;
        public Sprite timeSprite;
        public Sprite demoteSprite;

        [Header("Components")]
        public TMP_Text titleText;
        public TMP_Text messageText;
        public Image    iconImage;
        public Image    bannerImage;
        public Button   okButton;
        public Button   yesButton;
        public Button   noButton;

        /// <summary>
        /// Stays null until the first Show; the null check there makes InitializeEvent, and so the
        /// button listeners, run only once.
        /// </summary>
        OnFinishEvent m_onFinish;

        bool m_timeState;

        private void InitializeEvent()
        {
            m_onFinish = new OnFinishEvent();
            okButton.onClick.AddListener(() => Close(DialogResult.OK));
            yesButton.onClick.AddListener(() => Close(DialogResult.Yes));
            noButton.onClick.AddListener(() => Close(DialogResult.No));
        }

        public void Show(PopupMessageAssets.PopupMessage popupMessage, ButtonType buttonType = ButtonType.OK, UnityAction<DialogResult> onFinish = null)
        {
            // Title, text and icon come from the message asset; this overload never shows a
            // banner.
            Show(popupMessage.title, popupMessage.message, buttonType, popupMessage.iconType, null, onFinish);
        }

        public void Show(string title, string message, ButtonType buttonType, IconType iconType = IconType.None, Sprite banner = null, UnityAction<DialogResult> onFinish = null)
        {
            titleText.text = title;
            messageText.text = message;

            switch(buttonType)
            {
                case ButtonType.OK:
                    okButton.gameObject.SetActive(true);
                    yesButton.gameObject.SetActive(false);
                    noButton.gameObject.SetActive(false);
                    break;
                case ButtonType.YesNo:
                    okButton.gameObject.SetActive(false);
                    yesButton.gameObject.SetActive(true);
                    noButton.gameObject.SetActive(true);
                    break;
                default:
                    okButton.gameObject.SetActive(false);
                    yesButton.gameObject.SetActive(false);
                    noButton.gameObject.SetActive(false);
                    break;
            }

            SetIcon(iconType);

            if (banner != null)
            {
                bannerImage.sprite = banner;
                bannerImage.gameObject.SetActive(true);
            }
            else
            {
                bannerImage.gameObject.SetActive(false);
            }

            if (m_onFinish == null)
            {
                InitializeEvent();
            }

            // The previous callback is replaced, so a second Show before Close means only the
            // newer caller receives the result.
            m_onFinish.RemoveAllListeners();

            if (onFinish != null)
            {
                m_onFinish.AddListener(onFinish);
            }

            // Pausing here saves the clock's enabled flag; showing again before Close keeps the
            // flag saved by the first Show.
            SetTime(false);

            gameObject.SetActive(true);
        }

        private void SetIcon(IconType iconType)
        {
            switch(iconType)
            {
                case IconType.Happy:
                    iconImage.sprite = happySprite;
                    break;
                case IconType.Money:
                    iconImage.sprite = moneySprite;
                    break;
                case IconType.Promote:
                    iconImage.sprite = promoteSprite;
                    break;
                case IconType.Sad:
                    iconImage.sprite = sadSprite;
                    break;
                case IconType.Time:
                    iconImage.sprite = timeSprite;
                    break;
                case IconType.Apartment:
                    iconImage.sprite = apartmentSprite;
                    break;
                case IconType.Demote:
                    iconImage.sprite = demoteSprite;
                    break;
            }

            // For None, the image is hidden and its old sprite is left in place.
            iconImage.gameObject.SetActive(iconType != IconType.None);
        }

        private void Close(DialogResult dialogResult)
        {
            // The clock is restored before the callback runs, so a callback that opens another
            // popup saves the clock's real state.
            SetTime(true);

            gameObject.SetActive(false);

            // The result reaches the listener last, after the window is already hidden.
            m_onFinish.Invoke(dialogResult);
        }

        private void SetTime(bool enable)
        {
            var time = PersistentObject<Gameplay.TimeManager>.GetActiveObject();
            if (time != null)
            {
                if (enable == false)
                {
                    if (!gameObject.activeSelf) m_timeState = time.enabled;
                    time.enabled = false;
                }
                else
                {
                    time.enabled = m_timeState;
                }
            }
        }
    }
}
