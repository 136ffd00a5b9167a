/*
 * Presents items unlocked by finishing a stage, one panel at a time. Initialize records for a
 * stage ID whether the music reward applies and which inventories become new, then hides
 * everything. Show runs IE_Unlock once: it disables the persistent TimeManager, shows the music
 * panel first and each inventory panel after it, and at the end restores the TimeManager's earlier
 * enabled state. Each panel hides the OK button for m_buttonDelay, then waits until Next sets
 * m_okFlag, and inventory panels record the item in the savegame as soon as they appear.
 */
using Grammarian.Gameplay;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Grammarian.UI
{
    public class UIUnlockInventory : MonoBehaviour
    {
        [SerializeField] private InventoryAssets m_inventoryAssets;
        [SerializeField] private MusicAssets m_musicAssets;

        [SerializeField] private RectTransform m_panel;
        [SerializeField] private Button m_okButton;
        [SerializeField] private Image m_icon;
        [SerializeField] private TMP_Text m_itemName;
        [SerializeField] private TMP_Text m_itemEffect;
        [SerializeField] private TMP_Text m_itemDescription;
        [SerializeField] private float m_itemDelay = 1f;
        [SerializeField] private float m_buttonDelay = 2f;
        [TextArea]
        [SerializeField] private string m_inventoryDescription = "";
        [TextArea]
        [SerializeField] private string m_musicDescription = "";

        /// <summary>
        /// Placeholder in the description templates, replaced with the item's name: a template "You
        /// got [item_name]" becomes "You got" followed by the name.
        /// </summary>
        private const string M_ITEM_TAG = "[item_name]";

        /// <summary>
        /// Set by Next and cleared at the start of each panel; the panel coroutines poll it every
        /// frame.
        /// </summary>
        private bool m_okFlag;
        private bool m_unlockingMusic;
        private List<Inventory> m_newInventories;
        /// <summary>
        /// Non-null while IE_Unlock runs, which blocks a second Show.
        /// </summary>
        private Coroutine m_coroutine;

        public bool HasNewItem { get { return m_unlockingMusic || (m_newInventories != null && m_newInventories.Count > 0); } }

        /// <summary>
        /// Initializes the UI based on the provided stage ID.
        /// </summary>
        /// <param name="stageID">The ID of the current stage.</param>
        public void Initialize(string stageID)
        {
            m_okFlag = false;
            // The delay between panels is at least one physics step.
            m_itemDelay = Mathf.Max(Time.fixedDeltaTime, m_itemDelay);
            m_unlockingMusic = stageID == m_musicAssets.unlockStageID;
            m_newInventories = m_inventoryAssets.GetNewlyUnlockedInventories(stageID);
            m_panel.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Displays the UI and starts the coroutine for unlocking items.
        /// </summary>
        public void Show()
        {
            if ((m_coroutine != null) || !HasNewItem)
            {
                return;
            }

            gameObject.SetActive(true);
            m_coroutine = StartCoroutine(IE_Unlock());
        }

        /// <summary>
        /// Coroutine to handle the unlocking process.
        /// </summary>
        private IEnumerator IE_Unlock()
        {
            TimeManager timeManager = PersistentObject<TimeManager>.GetActiveObject();
            bool timeState = timeManager.enabled;
            // The previous state is kept, so a TimeManager that was already disabled stays
            // disabled afterward.
            timeManager.enabled = false;

            if (m_unlockingMusic)
            {
                yield return StartCoroutine(IE_UnlockMusic());

                // The gap after the music panel appears only if inventory panels follow.
                if ((m_newInventories != null) && (m_newInventories.Count > 0))
                {
                    yield return new WaitForSeconds(m_itemDelay);
                }
            }

            if (m_newInventories != null)
            {
                for (int i = 0; i < m_newInventories.Count; i++)
                {
                    yield return StartCoroutine(IE_UnlockInventory(m_newInventories[i]));

                    // There is no gap after the last panel: music plus two items runs music, gap,
                    // item, gap, item.
                    if (i < m_newInventories.Count - 1)
                    {
                        yield return new WaitForSeconds(m_itemDelay);
                    }
                }
            }

            timeManager.enabled = timeState;
            m_coroutine = null;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Coroutine to handle the unlocking of music items.
        /// </summary>
        private IEnumerator IE_UnlockMusic()
        {
            m_okFlag = false;
            m_icon.sprite = m_musicAssets.unlockIcon;
            m_itemName.text = m_musicAssets.unlockItemName;
            m_itemDescription.text = m_musicDescription.Replace(M_ITEM_TAG, m_musicAssets.unlockItemName);
            m_itemEffect.gameObject.SetActive(false);
            // Effect text is hidden for music; inventory panels show it.
            m_okButton.gameObject.SetActive(false);
            m_panel.gameObject.SetActive(true);

            WaitForEndOfFrame wff = new WaitForEndOfFrame();

            if (m_buttonDelay > 0)
            {
                yield return new WaitForSeconds(m_buttonDelay);
            }
            
            m_okButton.gameObject.SetActive(true);

            while (!m_okFlag)
            {
                yield return wff;
            }

            // One more frame passes after the flag is set before the panel hides.
            yield return wff;
            m_panel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Coroutine to handle the unlocking of other inventory items.
        /// </summary>
        private IEnumerator IE_UnlockInventory(Inventory inventory)
        {
            m_okFlag = false;
            m_icon.sprite = inventory.GetComponent<Image>().sprite;
            m_itemName.text = inventory.invName;
            m_itemDescription.text = m_inventoryDescription.Replace(M_ITEM_TAG, inventory.invName);
            m_itemEffect.text = inventory.effects;
            m_itemEffect.gameObject.SetActive(true);
            m_okButton.gameObject.SetActive(false);
            m_panel.gameObject.SetActive(true);

            // The item is redeemed when the panel opens, before the player presses OK; the result
            // is not used here.
            RedeemInventory(inventory);
            WaitForEndOfFrame wff = new WaitForEndOfFrame();

            if (m_buttonDelay > 0)
            {
                yield return new WaitForSeconds(m_buttonDelay);
            }
            
            m_okButton.gameObject.SetActive(true);

            while (!m_okFlag)
            {
                yield return wff;
            }

            yield return wff;
            m_panel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Redeems an inventory item and returns whether it was added successfully.
        /// </summary>
        /// <param name="inventory">The inventory item to redeem.</param>
        /// <returns>True if the item was added, false otherwise.</returns>
        private bool RedeemInventory(Inventory inventory)
        {
            try
            {
                // The name is recorded once in redeemedInventories, and it goes into the inventory
                // only while the player's inventory UI is not full.
                if ((SavegameManager.Instance.data.redeemedInventories != null) && !SavegameManager.Instance.data.redeemedInventories.Contains(inventory.invName))
                {
                    SavegameManager.Instance.data.redeemedInventories.Add(inventory.invName);
                }

                if (!PersistentObject<CanvasPlayer>.GetActiveObject().inventoryUI.IsFull)
                {
                    SavegameManager.Instance.data.inventories.Add(inventory.invName);
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Proceeds to the next item in the unlocking process.
        /// </summary>
        public void Next()
        {
            // Takes effect only while the OK button is active; a call while the button is hidden
            // sets the flag to false.
            m_okFlag = m_okButton.gameObject.activeInHierarchy;
        }
    }
}
