/*
 * Inventory shop that lists consumables, furniture and music read from the save's shopping data,
 * plus one discounted item. LoadItems generates stock when the save has none, then rebuilds every
 * item view from the save; clicking an item selects it and fills the description panel.
 * RequestToBuy checks money (and, for consumables, free inventory space), then asks for
 * confirmation; the matching callback marks the item sold, updates the ownership data and deducts
 * the price. UpdateSaveData copies every view's state back into the shopping data and saves, and
 * spending totals raise analytics events at fixed steps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using HyperCasual.Core;
using HyperCasual.Gameplay;
using Grammarian.Gameplay;
using Rewired;
using UnityEngine.EventSystems;

namespace Grammarian.UI
{
    public class UIShopInventory : MonoBehaviour
    {
        [Header("Assets")]
        public InventoryAssets inventoryAssets;        
        public FurnitureAssets furnitureAssets;
        public MusicAssets musicAssets;
        public ConsumableItem consumablePrefab;
        public FurnitureItem furniturePrefab;
        public MusicItem musicPrefab;

        [Header("Components")]
        public ConsumableItem discountConsumable;
        public FurnitureItem discountFurniture;
        public MusicItem discountMusic;
        public TMP_Text nameTxt;
        public TMP_Text priceTxt;        
        public TMP_Text typeTxt;
        public TMP_Text descTxt;
        public TMP_Text effectTxt;
        public TMP_Text lockedTxt;
        public TMP_Text soldTxt;
        public Image icon;
        public Button purchaseButton;
        public RectTransform itemParent;

        [Header("Parameters")]
        public int maxItems;
        public List<int> discountPattern;
        
        [Header("Sound")]
        public AudioReferer itemFullSound;
        public AudioReferer buyConfirmSound;
        public AudioReferer purchaseSound;
        public AudioReferer insufficientSound;

        /// <summary>
        /// Spending milestone sizes: an analytics event fires each time the running total crosses a
        /// multiple of these.
        /// </summary>
        const int M_CONSUMABLE_STEP = 500;
        const int M_FURNITURE_STEP = 1000;

        /// <summary>
        /// Views for the regular stock, built in save order. The three discount views are separate
        /// objects outside this list, so selection outlines and UpdateSaveData's per-item loop do
        /// not cover them.
        /// </summary>
        List<InventoryItem> m_items;
        InventoryItem m_selectedItem;

        private void OnEnable()
        {
            // On re-enable, the first item is selected if nothing is selected or the old selection
            // is no longer in the list, for example after a rebuild destroyed it.
            if(m_items != null && m_items.Count > 0)
            {
                if(m_selectedItem == null || !m_items.Contains(m_selectedItem))
                {
                    SelectItem(m_items[0]);
                }
            }
        }

        public void LoadItems()
        {
            // New stock is generated for the current stage when the saved list is empty or the
            // discount item has no name; otherwise the saved stock is reused as is.
            if (SavegameManager.Instance.data.shoppingData.items.Count <= 0 || string.IsNullOrEmpty(SavegameManager.Instance.data.shoppingData.discountItem.name))
            {
                // Populate new items if set save did not have any (new game) 
                SavegameManager.Instance.data.shoppingData.PopulateNewItems(furnitureAssets, musicAssets, inventoryAssets, SavegameManager.Instance.data.currentStage, discountPattern, maxItems);
                SavegameManager.Instance.Save();
            }
            PopulateFromSaveGame(); 
        }

        private void PopulateFromSaveGame()
        {
            SavegameData.ShopItemData current;

            // Old views are destroyed first, so calling this again does not duplicate the list.
            ClearItems();

            // Add regular items
            for (int i = 0; i < SavegameManager.Instance.data.shoppingData.items.Count; i++)
            {
                current = SavegameManager.Instance.data.shoppingData.items[i];

                switch (current.itemType)
                {
                    case UIShop.ItemType.Consumable:

                        // Saved entries are matched to assets by name; an entry whose name matches
                        // no asset gets no view and is silently dropped from the list.
                        Inventory inventory = inventoryAssets.inventories.Find(x => x.invName == current.name);

                        if (inventory != null)
                        {
                            ConsumableItem instance = InstantiateConsumableItem(inventory, current.id);
                            // The instantiate helper sets a default state, which the saved state
                            // then overrides.
                            instance.SetState(current.state);
                            m_items.Add(instance);
                        }
                        break;

                    case UIShop.ItemType.Furniture:

                        Furniture furniture = furnitureAssets.furnitures.Find(x => x.displayName == current.name);

                        if (furniture != null)
                        {
                            FurnitureItem instance = InstantiateFurnitureItem(furniture, current.id);
                            InventoryItem.State state = current.state;

                            // Set the item to not be locked if player reached proper apartment index
                            if (state == InventoryItem.State.Locked && SavegameManager.Instance.data.apartmentIndex >= furniture.minApartment)
                            {
                                state = InventoryItem.State.Normal;
                            }

                            instance.SetState(state);
                            m_items.Add(instance);
                        }
                        break;

                    case UIShop.ItemType.Music:

                        // FindIndex returns -1 when no title matches, which the check below uses
                        // to skip the entry.
                        int index = musicAssets.sources.FindIndex(x => x.title == current.name);

                        if (index >= 0)
                        {
                            MusicItem instance = InstantiateMusicItem(musicAssets.sources[index], current.id);
                            instance.SetState(current.state);
                            m_items.Add(instance);
                        }

                        break;
                }
            }

            // Add discount item
            if (!string.IsNullOrEmpty(SavegameManager.Instance.data.shoppingData.discountItem.name))
            {
                // The discount amount is saved separately from the item and passed through as a
                // percentage.
                SetDiscountItem(SavegameManager.Instance.data.shoppingData.discountItem, SavegameManager.Instance.data.shoppingData.discountAmt);
            }           
        }

        private ConsumableItem InstantiateConsumableItem(Inventory inventory, string savedataID)
        {
            ConsumableItem newItem = Instantiate(consumablePrefab, itemParent);
            newItem.Initialize(inventory, savedataID);
            newItem.SetState(InventoryItem.State.Normal);

            return newItem;
        }

        private FurnitureItem InstantiateFurnitureItem(Furniture furniture, string savedataID)
        {
            FurnitureItem newItem = Instantiate(furniturePrefab, itemParent);
            newItem.Initialize(furniture, savedataID);

            // Furniture ownership is keyed by the pair of category and level, not by name.
            int furnitureStateIndex = SavegameManager.Instance.data.furnitureData.stateData.FindIndex(x => x.category == furniture.category && x.level == furniture.level);

            // Assign states
            if (furnitureStateIndex >= 0)
            {
                // If furniture is already bought, don't need to display
                if (SavegameManager.Instance.data.furnitureData.stateData[furnitureStateIndex].isUnlocked)
                {
                    newItem.SetState(InventoryItem.State.SoldOut);
                }
                else
                {
                    // If not bought and not unlocked yet, set to locked
                    newItem.SetState(SavegameManager.Instance.data.apartmentIndex >= furniture.minApartment ?
                            InventoryItem.State.Normal : InventoryItem.State.Locked);
                }
            }

            return newItem;
        }

        private MusicItem InstantiateMusicItem(MusicAssets.Source musicSource, string savedataID)
        {
            MusicItem newItem = Instantiate(musicPrefab, itemParent);
            newItem.Initialize(musicSource, savedataID);

            int musicStateIndex = SavegameManager.Instance.data.musicData.FindIndex(x => x.title == musicSource.title);

            // Assign states
            if (musicStateIndex >= 0)
            {
                SavegameData.MusicData musicData = SavegameManager.Instance.data.musicData[musicStateIndex];
                newItem.SetState(musicData.isUnlocked ? InventoryItem.State.Locked : InventoryItem.State.Normal);
            }

            return newItem;
        }

        /// <summary>
        /// Destroys existing views from back to front, then starts an empty list. Unity defers
        /// Destroy to the end of the frame, so the old objects linger briefly but are no longer
        /// referenced.
        /// </summary>
        private void ClearItems()
        {
            if(m_items == null)
            {
                m_items = new List<InventoryItem>();
            }
            else
            {
                for(int i = (m_items.Count - 1); i >= 0; i--)
                {
                    Destroy(m_items[i].gameObject);
                }
            }

            m_items = new List<InventoryItem>();
        }

        private void SetDiscountItem(SavegameData.ShopItemData discountItem, int discountAmount)
        {
            // Only the panel for the discount item's type stays active; UpdateSaveData later
            // checks which one is active to decide where the discount state comes from.
            discountConsumable.gameObject.SetActive(discountItem.itemType == UIShop.ItemType.Consumable);
            discountFurniture.gameObject.SetActive(discountItem.itemType == UIShop.ItemType.Furniture);
            discountMusic.gameObject.SetActive(discountItem.itemType == UIShop.ItemType.Music);

            switch (discountItem.itemType)
            {
                case UIShop.ItemType.Consumable:

                    Inventory inventory = inventoryAssets.inventories.Find(x => x.invName == discountItem.name);
                    // A saved name that matches no asset shows no discount, as the regular stock drops it.
                    if (inventory == null) { discountConsumable.gameObject.SetActive(false); break; }
                    // The discount is set before Initialize, so the cost text that Initialize
                    // writes already shows the reduced price.
                    discountConsumable.discount = discountAmount;
                    discountConsumable.Initialize(inventory, discountItem.id);
                    // The description receives the asset's full price, so the button text shows
                    // the undiscounted amount while the item's own cost text shows the sale price.
                    SetDiscountDescription(discountConsumable.transform, discountAmount, inventory.invName, "Consumable", inventory.price);
                    discountConsumable.SetState(discountItem.state);

                    break;

                case UIShop.ItemType.Furniture:

                    Furniture furniture = furnitureAssets.furnitures.Find(x => x.displayName == discountItem.name);
                    if (furniture == null) { discountFurniture.gameObject.SetActive(false); break; }
                    discountFurniture.discount = discountAmount;
                    discountFurniture.Initialize(furniture, discountItem.id);
                    SetDiscountDescription(discountFurniture.transform, discountAmount, furniture.displayName,
                        string.Format("Level {0} Furniture", furniture.level), furniture.price);
                    discountFurniture.SetState(discountItem.state);

                    break;

                case UIShop.ItemType.Music:

                    MusicAssets.Source musicSource = musicAssets.sources.Find(x => x.title == discountItem.name);
                    // A missing match is detected by comparing titles instead of testing for null.
                    if (musicSource.title != discountItem.name) { discountMusic.gameObject.SetActive(false); break; }
                    discountMusic.discount = discountAmount;
                    discountMusic.Initialize(musicSource, discountItem.id);
                    SetDiscountDescription(discountMusic.transform, discountAmount, musicSource.title, "Music Track", musicSource.price);
                    discountMusic.SetState(discountItem.state);

                    break;
            }
        }
        
        /// <summary>
        /// Finds child text objects by exact name under the discount view, so renaming any of those
        /// children in the prefab breaks these lookups. For example, a discount of 30 writes
        /// "Today's special! 30% OFF!".
        /// </summary>
        private void SetDiscountDescription(Transform itemTransform, int discount, string itemName, string itemType, int fullPrice)
        {
            string saleStr = "Sale";
            string nameStr = "Name";
            string typeStr = "Type";
            string buttonStr = "Button Buy/Full Price";

            itemTransform.Find(saleStr).GetComponent<TMP_Text>().text = string.Format("Today's special! {0}% OFF!", discount);
            itemTransform.Find(nameStr).GetComponent<TMP_Text>().text = itemName;
            itemTransform.Find(typeStr).GetComponent<TMP_Text>().text = itemType;
            itemTransform.Find(buttonStr).GetComponent<TMP_Text>().text = fullPrice.ToString();
        }

        // ================================================
        // Shop Description Functions
        // ================================================

        public void SelectItem(InventoryItem item)
        {
            m_selectedItem = item;

            // Dispatches on the item type to the matching overload, using GetComponent to reach
            // the concrete subclass.
            switch (item.ItemType)
            {
                case UIShop.ItemType.Consumable:
                    SetDescription(item.GetComponent<ConsumableItem>());
                    break;

                case UIShop.ItemType.Furniture:
                    SetDescription(item.GetComponent<FurnitureItem>());
                    break;

                case UIShop.ItemType.Music:
                    SetDescription(item.GetComponent<MusicItem>());
                    break;
            }

            // Enable select outline
            foreach(InventoryItem otherItem in m_items)
            {
                otherItem.selectedTransform.gameObject.SetActive(otherItem == m_selectedItem);
            }
        }

        private void SetDescription(ConsumableItem item)
        {
            nameTxt.text = item.Inventory.invName;
            priceTxt.text = item.GetPrice().ToString();
            typeTxt.text = "Consumable";
            descTxt.text = item.Inventory.description;
            effectTxt.text = item.Inventory.effects;

            // The effects text is shown only while the item can be bought. Consumables never show
            // the locked text, because nothing here locks them.
            effectTxt.gameObject.SetActive(item.state == InventoryItem.State.Normal);
            lockedTxt.gameObject.SetActive(false);
            soldTxt.gameObject.SetActive(item.state == InventoryItem.State.SoldOut);
            icon.sprite = item.icon.sprite;

            // Buying is allowed only in the Normal state, so both locked and sold-out items
            // disable the button.
            purchaseButton.interactable = item.state == InventoryItem.State.Normal;
        }

        private void SetDescription(FurnitureItem item)
        {
            nameTxt.text = item.Furniture.displayName;
            priceTxt.text = item.GetPrice().ToString();
            typeTxt.text = string.Format("Level {0} Furniture", item.Furniture.level);
            descTxt.text = item.Furniture.description;
            effectTxt.text = item.Furniture.effects;

            effectTxt.gameObject.SetActive(item.state == InventoryItem.State.Normal);
            lockedTxt.gameObject.SetActive(item.state == InventoryItem.State.Locked);
            soldTxt.gameObject.SetActive(item.state == InventoryItem.State.SoldOut);
            icon.sprite = item.icon.sprite;

            purchaseButton.interactable = item.state == InventoryItem.State.Normal;
        }

        private void SetDescription(MusicItem item)
        {
            nameTxt.text = item.MusicSource.title;
            priceTxt.text = item.GetPrice().ToString();
            typeTxt.text = "Music Track";
            descTxt.text = item.MusicSource.description;
            // Music tracks have no effects line, so it is cleared and hidden.
            effectTxt.text = "";

            effectTxt.gameObject.SetActive(false);
            lockedTxt.gameObject.SetActive(false);
            soldTxt.gameObject.SetActive(item.state == InventoryItem.State.SoldOut);
            icon.sprite = item.icon.sprite;

            purchaseButton.interactable = item.state == InventoryItem.State.Normal;
        }

        // ===============================
        // Buy callbacks
        // ===============================

        public void RequestToBuy()
        {
            // With nothing selected, for example when the stock is empty, the request is ignored.
            if (m_selectedItem == null) { return; }

            CanvasPlayer player = PersistentObject<CanvasPlayer>.GetActiveObject();

            if (m_selectedItem.ItemType == UIShop.ItemType.Consumable)
            {
                ConsumableItem consumableItem = m_selectedItem.GetComponent<ConsumableItem>();
                
                // Check money first
                if (SavegameManager.Instance.data.money < consumableItem.GetPrice())
                {
                    ShowInsufficientMoneyPopup();
                    return;
                }
                else if(player.inventoryUI.IsFull)
                {
                    itemFullSound?.Play();
                    player.popupWindow.Show(PopupMessageAssets.Instance.fullInventory, WindowPopup.ButtonType.OK);
                    return;
                }

                buyConfirmSound?.Play();
                // The Yes/No callback reads m_selectedItem when the answer arrives, not the item
                // that was named in the prompt.
                player.popupWindow.Show(PopupMessageAssets.Instance.buyConfirmation.ReplaceMessage("[thing]", 
                    consumableItem.Inventory.invName), WindowPopup.ButtonType.YesNo, BuyConsumableCallback);
            }
            else if(m_selectedItem.ItemType == UIShop.ItemType.Furniture)
            {
                // Furniture and music skip the inventory-space check, since they are not added to
                // the consumable inventory.
                FurnitureItem furnitureItem = m_selectedItem.GetComponent<FurnitureItem>();

                if (SavegameManager.Instance.data.money < furnitureItem.GetPrice())
                {
                    ShowInsufficientMoneyPopup();
                    return;
                }

                buyConfirmSound?.Play();                
                player.popupWindow.Show(PopupMessageAssets.Instance.buyConfirmation.ReplaceMessage("[thing]", 
                    furnitureItem.Furniture.displayName), WindowPopup.ButtonType.YesNo, BuyFurnitureCallback);
            }
            else if(m_selectedItem.ItemType == UIShop.ItemType.Music)
            {
                MusicItem musicItem = m_selectedItem.GetComponent<MusicItem>();

                if (SavegameManager.Instance.data.money < musicItem.GetPrice())
                {
                    ShowInsufficientMoneyPopup();
                    return;
                }

                buyConfirmSound?.Play();

                // The prompt names music as its title followed by the artist.
                player.popupWindow.Show(PopupMessageAssets.Instance.buyConfirmation.ReplaceMessage("[thing]",
                    $"{musicItem.MusicSource.title} by {musicItem.MusicSource.artist}"), 
                    WindowPopup.ButtonType.YesNo, BuyMusicCallback);
            }
        }

        private void ShowInsufficientMoneyPopup()
        {
            insufficientSound?.Play();
            PersistentObject<CanvasPlayer>.GetActiveObject().popupWindow.Show(PopupMessageAssets.Instance.insufficientMoney, 
                WindowPopup.ButtonType.OK);
        }

        private void BuyConsumableCallback(WindowPopup.DialogResult dialogResult)
        {
            // Each callback bails out if the selection was cleared while the popup was open.
            if (m_selectedItem == null) { return; }

            if (dialogResult == WindowPopup.DialogResult.Yes)
            {
                ConsumableItem item = m_selectedItem.GetComponent<ConsumableItem>();

                // Set state
                m_selectedItem.SetState(InventoryItem.State.SoldOut);
                SetDescription(item);

                // Play purchase sound
                purchaseSound?.Play();

                // Add to inventory
                SavegameManager.Instance.data.inventories.Add(item.Inventory.invName);

                // Deduce money and save   
                SavegameManager.Instance.AddMoney(-item.GetPrice());
                // Called before UpdateSaveData, so the new spending total is included in the same
                // save.
                UpdateSpentData(UIShop.ItemType.Consumable, item.GetPrice());
                UpdateSaveData();
            }
        }

        private void BuyFurnitureCallback(WindowPopup.DialogResult dialogResult)
        {
            if (m_selectedItem == null) { return; }

            if (dialogResult == WindowPopup.DialogResult.Yes)
            {
                FurnitureItem fItem = m_selectedItem.GetComponent<FurnitureItem>();                
                // Two lookups are needed: the state row for this category and level records
                // ownership, and the slot row for the category records which level is now fitted.
                int furnitureStateIndex = SavegameManager.Instance.data.furnitureData.stateData.FindIndex(x => 
                    x.category == fItem.Furniture.category && x.level == fItem.Furniture.level);
                int furnitureSlotIndex = SavegameManager.Instance.data.furnitureData.slotData.FindIndex(x =>
                    x.category == fItem.Furniture.category );

                // Update savedata 
                if (furnitureStateIndex >= 0 && furnitureSlotIndex >= 0)
                {
                    SavegameData.FurnitureStateData data = SavegameManager.Instance.data.furnitureData.stateData[furnitureStateIndex];
                    SavegameData.FurnitureSlotData slotData = SavegameManager.Instance.data.furnitureData.slotData[furnitureSlotIndex];
                    data.isUnlocked = true;
                    slotData.level = fItem.Furniture.level;
                    // Each row is edited in a local copy and then stored back at its index.
                    SavegameManager.Instance.data.furnitureData.stateData[furnitureStateIndex] = data;
                    SavegameManager.Instance.data.furnitureData.slotData[furnitureSlotIndex] = slotData;
                }

                // Activate if it is in the current furniture
                FurnitureManager furnitureManager = FindObjectOfType<FurnitureManager>();

                // When no FurnitureManager is loaded, the purchase only changes save data.
                if(furnitureManager != null)
                {
                    furnitureManager.RegisterBoughtFurniture(fItem.Furniture);
                }

                // Set description
                m_selectedItem.SetState(InventoryItem.State.SoldOut);
                SetDescription(fItem);

                // Play purchase sound
                purchaseSound?.Play();

                // Deduce money and save
                SavegameManager.Instance.AddMoney(-fItem.GetPrice());
                SavegameManager.Instance.data.reminderTriggers.hasBoughtFurniture = true;
                UpdateSpentData(UIShop.ItemType.Furniture, fItem.GetPrice());
                UpdateSaveData();
            }
        }

        private void BuyMusicCallback(WindowPopup.DialogResult dialogResult)
        {
            if(m_selectedItem == null) { return; }

            if(dialogResult == WindowPopup.DialogResult.Yes)
            {
                MusicItem mItem = m_selectedItem.GetComponent<MusicItem>();
                int musicStateIndex = SavegameManager.Instance.data.musicData.FindIndex(x => x.title == mItem.MusicSource.title);

                // Update savedata
                if (musicStateIndex >= 0)
                {
                    SavegameData.MusicData data = SavegameManager.Instance.data.musicData[musicStateIndex];
                    data.isUnlocked = true;
                    SavegameManager.Instance.data.musicData[musicStateIndex] = data;
                }

                // Activate if playing
                PlayerManager player = PersistentObject<Grammarian.Gameplay.PlayerManager>.GetActiveObject();
                // Tells the music manager on the player to refresh its tracks, so it can pick up
                // the newly unlocked title.
                player.GetComponent<MusicManager>().UpdateTracks();

                // Set description
                m_selectedItem.SetState(InventoryItem.State.SoldOut);
                SetDescription(mItem);

                // Play sounds
                purchaseSound?.Play();

                // Deduce money and save
                SavegameManager.Instance.AddMoney(-mItem.GetPrice());
                // Music purchases skip UpdateSpentData; that method has no counter for music in
                // any case.
                UpdateSaveData();
            }
        }

        private void UpdateSpentData(UIShop.ItemType itemType, int price)
        {
            switch (itemType)
            {
                case UIShop.ItemType.Consumable:

                    // The check compares the old total with the old total plus the price, so it
                    // must run before the total is increased below.
                    if (IsTriggeringSpentEvent(SavegameManager.Instance.data.shoppingData.moneySpentOnConsumables, 
                        price, M_CONSUMABLE_STEP))
                    {
                        AnalyticsManager.SpendConsumable(SavegameManager.Instance.data.shoppingData.moneySpentOnConsumables + price);
                    }

                    SavegameManager.Instance.data.shoppingData.moneySpentOnConsumables += price;
                    break;

                case UIShop.ItemType.Furniture:

                    if (IsTriggeringSpentEvent(SavegameManager.Instance.data.shoppingData.moneySpentOnFurnitures, 
                        price, M_FURNITURE_STEP))
                    {
                        AnalyticsManager.SpendFurniture(SavegameManager.Instance.data.shoppingData.moneySpentOnFurnitures + price);
                    }

                    SavegameManager.Instance.data.shoppingData.moneySpentOnFurnitures += price;
                    break;

                case UIShop.ItemType.Music:
                    break;
            }
        }

        /// <summary>
        /// Copies each listed view's state into the shopping entry with the same id; entries with
        /// no view keep their stored state. The discount entry takes the state of whichever
        /// discount view is active, and then the whole save is written.
        /// </summary>
        private void UpdateSaveData()
        {
            // Update item data
            foreach (InventoryItem inventory in m_items)
            {
                switch (inventory.ItemType)
                {
                    case UIShop.ItemType.Consumable:
                        string consumableName = inventory.GetComponent<ConsumableItem>().Inventory.invName;
                        break;

                    case UIShop.ItemType.Furniture:
                        string furnitureName = inventory.GetComponent<FurnitureItem>().Furniture.displayName;
                        break;

                    case UIShop.ItemType.Music:
                        MusicAssets.Source musicSource = inventory.GetComponent<MusicItem>().MusicSource;
                        break;
                }

                int itemIndex = SavegameManager.Instance.data.shoppingData.items.FindIndex(x => x.id == inventory.SavedataID);

                // A view whose id matches no saved entry is skipped.
                if (itemIndex >= 0)
                {
                    SavegameData.ShopItemData data = SavegameManager.Instance.data.shoppingData.items[itemIndex];
                    data.state = inventory.state;
                    SavegameManager.Instance.data.shoppingData.items[itemIndex] = data;
                }
            }

            // Update discount data
            SavegameData.ShopItemData discountItemData = SavegameManager.Instance.data.shoppingData.discountItem;

            // SetDiscountItem leaves at most one discount view active. If none is active, for
            // example when the saved name matched no asset, the discount state is written back
            // unchanged.
            if (discountConsumable.gameObject.activeSelf)
            {
                discountItemData.state = discountConsumable.state;
            }
            else if (discountFurniture.gameObject.activeSelf)
            {
                discountItemData.state = discountFurniture.state;

            }
            else if(discountMusic.gameObject.activeSelf)
            {
                discountItemData.state = discountMusic.state;
            }

            SavegameManager.Instance.data.shoppingData.discountItem = discountItemData;

            SavegameManager.Instance.Save();
        }

        /// <summary>
        /// Reports whether a purchase crosses a step boundary, using integer division to count
        /// whole steps. With step 500, spending 100 from 450 moves from step 0 to 1 and returns
        /// true; spending 400 from 550 stays in step 1 and returns false.
        /// </summary>
        private bool IsTriggeringSpentEvent(int lastSpent, int currentPrice, int step)
        {
            int lastCheckpoint = lastSpent / step;
            int newCheckpoint = (lastSpent + currentPrice) / step;

            return newCheckpoint > lastCheckpoint;
        }
    }
    /// <summary>
    /// Shop view for a consumable; its price comes from the Inventory asset minus the view's
    /// discount.
    /// </summary>
    public class ConsumableItem : InventoryItem
    {
        public override UIShop.ItemType ItemType => UIShop.ItemType.Consumable;

        public Inventory Inventory { get; private set; }

        public void Initialize(Inventory inventory, string savedataID)
        {
            this.Inventory = inventory;
            this.SavedataID = savedataID;
            costTxt.text    = GetPrice().ToString();
            // The icon is copied from the Image component on the inventory asset.
            icon.sprite     = this.Inventory.GetComponent<UnityEngine.UI.Image>().sprite;
        }

        /// <summary>
        /// The discount is clamped to 0–100 percent and the cut is truncated, so rounding favours
        /// the shop. For example, price 99 at 25% gives a cut of 24.75, truncated to 24, for a
        /// final price of 75.
        /// </summary>
        public override int GetPrice()
        {
            int actualDiscount = Mathf.Clamp(discount, 0, 100);
            int itemDiscount   = (int)((float)Inventory.price * actualDiscount / 100.0f);
            return Inventory.price - itemDiscount;
        }
    }
    /// <summary>
    /// Shop view for a furniture piece; pricing works like ConsumableItem, with the Furniture asset
    /// as the base.
    /// </summary>
    public class FurnitureItem : InventoryItem
    {
        public override UIShop.ItemType ItemType => UIShop.ItemType.Furniture;

        public Furniture Furniture { get; private set; }

        public void Initialize(Furniture furniture, string savedataID)
        {
            this.Furniture = furniture;
            this.SavedataID = savedataID;
            costTxt.text = GetPrice().ToString();
            icon.sprite = this.Furniture.icon;
        }

        public override int GetPrice()
        {
            int actualDiscount = Mathf.Clamp(discount, 0, 100);
            int itemDiscount   = (int)((float)Furniture.price * actualDiscount / 100.0f);
            return Furniture.price - itemDiscount;
        }
    }

    /// <summary>
    /// Base view shared by every shop item. SetState records the state and toggles the locked and
    /// sold overlays, and a click forwards this view to the nearest parent UIShopInventory.
    /// </summary>
    public class InventoryItem : ShopItem, IPointerClickHandler
    {
        public enum State { Normal, Locked, SoldOut }

        public State state;
        /// <summary>
        /// Discount as a percentage; values outside 0–100 are clamped when a subclass computes its
        /// price.
        /// </summary>
        public int discount;

        public TMPro.TMP_Text costTxt;
        public UnityEngine.UI.Image icon;
        public RectTransform lockedTransform;
        public RectTransform soldTransform;
        public RectTransform selectedTransform;

        /// <summary>
        /// Links the view to its shopping entry in the save; UpdateSaveData matches on this value.
        /// </summary>
        public string SavedataID { get; protected set; }

        public void SetState(State value)
        {
            this.state = value;
            // The two overlays depend only on the state, so Normal hides both.
            lockedTransform.gameObject.SetActive(state == State.Locked);
            soldTransform.gameObject.SetActive(state == State.SoldOut);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            UIShopInventory shopInventory = GetComponentInParent<UIShopInventory>();
            // A view outside any UIShopInventory ignores clicks.
            if (shopInventory == null)
            {
                return;
            }

            shopInventory.SelectItem(this);
        }

        /// <summary>
        /// The base price is zero; each concrete item overrides it.
        /// </summary>
        public virtual int GetPrice()
        {
            return 0;
        }
    }

    /// <summary>
    /// Shop view for a music track; pricing works like ConsumableItem, with the music source's
    /// price as the base.
    /// </summary>
    public class MusicItem : InventoryItem
    {
        public override UIShop.ItemType ItemType => UIShop.ItemType.Music;

        public MusicAssets.Source MusicSource { get; private set; }

        public void Initialize(MusicAssets.Source musicSource, string savedataID)
        {
            this.MusicSource = musicSource;
            this.SavedataID = savedataID;
            costTxt.text = GetPrice().ToString();
            icon.sprite = this.MusicSource.image;
        }

        public override int GetPrice()
        {
            int actualDiscount = Mathf.Clamp(discount, 0, 100);
            int itemDiscount   = (int)((float)MusicSource.price * actualDiscount / 100.0f);
            return MusicSource.price - itemDiscount;
        }
    }

    public class ShopItem : MonoBehaviour
    {
        /// <summary>
        /// Getter-only virtual property with no value set, so a subclass that does not override it
        /// reports Consumable, the first enum value.
        /// </summary>
        public virtual UIShop.ItemType ItemType { get; }
    }
}
