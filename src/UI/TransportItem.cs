/*
 * Displays one transport option in the transport list. Initialize fills the icon and texts from a
 * TransportAssets entry, and Select, Lock and Unlock toggle overlay transforms together with
 * matching flags. A click on an unlocked item hands it to the UITransport in the scene to become
 * the selection.
 */
using Grammarian.Gameplay;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class TransportItem : MonoBehaviour, IPointerClickHandler
    {
        public Image icon;
        public TMP_Text titleText;
        public TMP_Text arrivalText;
        public TMP_Text staminaText;
        public TMP_Text moodText;
        public TMP_Text costText;

        public RectTransform selectedTransform;
        public RectTransform lockedTransform;
        public RectTransform unlockedTransform;

        public Color positiveColor;
        public Color negativeColor;

        public TransportAssets.Data Data { get; private set; }
        public bool IsUnlocked { get; private set; }
        public bool IsSelected { get; private set; }

        public void Initialize(TransportAssets.Data data)
        {
            Data = data;
            icon.sprite = data.icon;
            titleText.text = data.name;
            arrivalText.text = GetArrivalMessage(data.arrivalTime);
            staminaText.text = GetStaminaMessage(data.stamina);
            // Zero counts as positive and gets positiveColor; only values below zero use
            // negativeColor.
            staminaText.color = data.stamina < 0 ? negativeColor : positiveColor;
            moodText.text = GetMoodMessage(data.mood);
            moodText.color = data.mood < 0 ? negativeColor : positiveColor;
            costText.text = GetCostMessage(data.cost);
        }

        private string GetArrivalMessage(string arrivalTime)
        {
            DateTime aTime = TimeManager.ParseTime(arrivalTime);
            return $"Arrive On {TimeManager.GetDisplayTime(aTime)} {TimeManager.GetDisplayAMPM(aTime)}";
        }

        private string GetStaminaMessage(float stamina)
        {
            // Rounded to two decimals, with a plus sign only above zero: 5 gives "+5% Stamina",
            // -3.456 gives "-3.46% Stamina", and 0 gives "0% Stamina".
            float val = (float)Math.Round(stamina, 2);
            return val > 0 ? $"+{val}% Stamina" : $"{val}% Stamina";
        }

        private string GetMoodMessage(float mood)
        {
            float val = (float)Math.Round(mood, 2);
            return val > 0 ? $"+{val} Mood" : $"{val} Mood";
        }

        private string GetCostMessage(int cost)
        {
            // Zero or negative cost shows as "Free".
            return cost > 0 ? cost.ToString() : "Free";
        }

        public void Select()
        {
            IsSelected = true;
            selectedTransform.gameObject.SetActive(true);
        }

        public void Unselect()
        {
            IsSelected = false;
            selectedTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlock and Lock each leave exactly one of the two state transforms visible.
        /// </summary>
        public void Unlock()
        {
            IsUnlocked = true;
            lockedTransform.gameObject.SetActive(false);
            unlockedTransform.gameObject.SetActive(true);
        }

        public void Lock()
        {
            IsUnlocked = false;
            lockedTransform.gameObject.SetActive(true);
            unlockedTransform.gameObject.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks on locked items are ignored.
            if (IsUnlocked)
            {
                // Looks up the first UITransport in the scene on each click.
                FindObjectOfType<UITransport>().Select(this);
            }
        }
    }
}
