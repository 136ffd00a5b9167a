/*
 * Handles a move request coming from an ApartmentItem. In demo builds, indices above the demo
 * limit are refused, and too little money shows a failure popup; otherwise a yes/no confirmation
 * opens. On yes the cost is deducted, the new apartment index and a reminder flag are saved, and
 * the shop is closed. A fade then starts, and its callback loads the new apartment's scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UIShopApartment : MonoBehaviour
    {
        [Header("Sound")]
        public AudioReferer moveConfirmSound;
        public AudioReferer purchaseSound;
        public AudioReferer insufficientSound;

        /// <summary>
        /// Holds the item awaiting confirmation; OnPopupFinished reads it once the popup returns an
        /// answer.
        /// </summary>
        ApartmentItem m_selectedItem;

        public void MoveApartment(ApartmentItem item)
        {
            m_selectedItem = item;

            var player = PersistentObject<CanvasPlayer>.GetActiveObject();

            var data = m_selectedItem.Data;

            // For example, with maxApartment at 1, apartmentID 2 is refused while the demo is
            // enabled, whatever the player's money.
            if (GameplaySettings.Instance.EnableDemo && item.apartmentID > GameplaySettings.Instance.demoSettings.maxApartment)
            {
                insufficientSound?.Play();
                player.popupWindow.Show(
                    PopupMessageAssets.Instance.demoApartmentFailure, 
                    WindowPopup.ButtonType.OK);
                return;
            }

            // Money equal to the cost is enough: 500 money against a cost of 500 goes on to the
            // confirmation.
            if (SavegameManager.Instance.data.money < data.cost)
            {

                insufficientSound?.Play();
                player.popupWindow.Show(
                    PopupMessageAssets.Instance.insufficientMoney, 
                    WindowPopup.ButtonType.OK);
            }
            else
            {
                moveConfirmSound?.Play();

                player.popupWindow.Show(
                    PopupMessageAssets.Instance.moveApartment.ReplaceMessage("[apartment]", data.displayName), 
                    WindowPopup.ButtonType.YesNo, 
                    OnPopupFinished);
            }
        }

        void OnPopupFinished(WindowPopup.DialogResult result)
        {
            if (result == WindowPopup.DialogResult.Yes)
            {
                var data = m_selectedItem.Data;

                // The cost is deducted here, after confirmation, not when the prompt is first
                // shown.
                SavegameManager.Instance.AddMoney(-data.cost);
                SavegameManager.Instance.data.apartmentIndex = m_selectedItem.apartmentID;
                SavegameManager.Instance.data.reminderTriggers.hasUpgradedApartment = true;
                // The save is written before the scene change starts, so the new apartment index
                // is stored on disk.
                SavegameManager.Instance.Save();
                Gameplay.FurnitureManager.JustMoveIn = true;

                FindObjectOfType<CanvasApartment>().shopUI.Close();

                CanvasFader.FaderEvent faderEvent = new CanvasFader.FaderEvent();
                // The scene load is deferred to the fader's event, so it happens only when the
                // fader fires it.
                faderEvent.AddListener(() => this.LoadNewApartmentScene(this.m_selectedItem));
                CanvasFader.Instance.Show(faderEvent, null);

                purchaseSound?.Play();
            }
        }

        void LoadNewApartmentScene(ApartmentItem item)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(item.Data.sceneName);
        }

    }
}
