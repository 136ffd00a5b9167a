/*
 * Fills a popup from a procrastination data entry, shows it, and closes it from its OK button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TMPro;

using Grammarian.Gameplay;
using System;

namespace Grammarian.UI
{
    public class UIProcrastination : MonoBehaviour
    {
        [Header("Components")]
        public TMP_Text titleTxt;
        public TMP_Text descriptionTxt;
        public TMP_Text durationTxt;
        public Image image;
        public Button okButton;

        public void Show(ProcrastinationAssets.Data data, UnityEngine.Events.UnityAction onCompleted = null)
        {
            DateTime duration = TimeManager.ParseTime(data.duration);
            // Shows only the Hour and Minute parts of the parsed time, in plural above 1. A parsed
            // time of 2 h 1 min becomes "2 hours 1 minute", and 0 stays singular.
            string durationStr = string.Format("{0} {1} {2} {3}", duration.Hour, duration.Hour > 1 ? "hours" : "hour", duration.Minute, duration.Minute > 1 ? "minutes" : "minute");

            titleTxt.text = data.title;
            descriptionTxt.text = data.description;
            durationTxt.text = durationStr;
            image.sprite = data.sprite;

            // Listeners are replaced on every Show so earlier callbacks do not fire again; Close
            // runs before onCompleted.
            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() => this.Close());
            if (onCompleted != null) { okButton.onClick.AddListener(onCompleted); }

            gameObject.SetActive(true);
        }

        private void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
