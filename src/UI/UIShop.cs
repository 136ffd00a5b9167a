/*
 * Top-level shop panel that switches between a main view, an inventory subpanel and an apartment
 * subpanel, with exactly one active per mode. Open resets to the main view, pauses the active
 * TimeManager and may start the shop tutorial. Close restores the clock's earlier enabled flag and
 * hides the panel. Back moves from a subpanel to the main view, or closes the shop from the main
 * view.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UIShop : MonoBehaviour
    {
        public enum ItemType { Consumable, Furniture, Music, Apartment }
        public enum Mode
        {
            Main,
            Inventory,
            Apartment
        }

        public UIShopInventory inventoryShop;
        public UIShopApartment apartmentShop;
        public RectTransform mainShop;
        public Mode mode;

        /// <summary>
        /// Holds the TimeManager's enabled flag as it was when Open paused it, so Close can put it
        /// back.
        /// </summary>
        bool m_timeState;

        void Start()
        {
            // Inventory items are built once at Start, before the player can open any subpanel.
            inventoryShop.LoadItems();
        }

        public void Open()
        {
            SetMode(Mode.Main);
            SetTime(false);
            gameObject.SetActive(true);

            CheckTutorial();
        }

        public void Close()
        {
            SetTime(true);
            gameObject.SetActive(false);
        }

        public void Back()
        {
            // Back does nothing while a tutorial is open.
            if (CanvasTutorial.IsOpened)
            {
                return;
            }

            if (mode == Mode.Main)
            {
                Close();
            }
            else
            {
                SetMode(Mode.Main);
            }
        }

        public void OpenInventoryShop()
        {
            SetMode(Mode.Inventory);
        }

        public void OpenApartmentShop()
        {
            SetMode(Mode.Apartment);
        }

        public void OpenMainShop()
        {
            SetMode(Mode.Main);
        }

        void SetMode(Mode value)
        {
            // The mode is stored before the panels are toggled so that Back reads the current
            // mode.
            this.mode = value;
            inventoryShop.gameObject.SetActive(value == Mode.Inventory);
            apartmentShop.gameObject.SetActive(value == Mode.Apartment);
            mainShop.gameObject.SetActive(value == Mode.Main);
        }

        void CheckTutorial()
        {
            var canvasApartment = GetComponentInParent<CanvasApartment>();
            // The tutorial runs only when the shop sits under a CanvasApartment, because that
            // canvas supplies the tutorial prefab.
            if (canvasApartment == null)
            {
                return;
            }

            if (CanvasTutorial.HasTutorial(CanvasTutorial.Type.Shop))
            {
                var tutorialUI       = GameObject.Instantiate(canvasApartment.tutorialPrefab);
                // The instantiated tutorial is flagged to destroy itself, so no reference to it is
                // kept here.
                tutorialUI.AutoDestroy = true;
                tutorialUI.Play(CanvasTutorial.Type.Shop);
            }
        }

        private void SetTime(bool enable)
        {
            var time = PersistentObject<Gameplay.TimeManager>.GetActiveObject();
            if (time != null)
            {
                if (enable == false)
                {
                    // Storing the flag before disabling means Close restores the earlier state, so
                    // a clock that was already paused stays paused after the shop closes.
                    m_timeState = time.enabled;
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
