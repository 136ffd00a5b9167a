using UnityEngine;
using UnityEngine.EventSystems;
using Grammarian.Gameplay;

namespace Grammarian.UI
{
    public class ConsumableItem : InventoryItem
    {
        public override UIShop.ItemType ItemType => UIShop.ItemType.Consumable;

        public Inventory Inventory { get; private set; }

        public void Initialize(Inventory inventory, string savedataID)
        {
            this.Inventory = inventory;
            this.SavedataID = savedataID;
            costTxt.text    = GetPrice().ToString();
            icon.sprite     = this.Inventory.GetComponent<UnityEngine.UI.Image>().sprite;
        }

        /// <summary>
        /// The discount is a percentage clamped to 0..100 and truncated toward zero, e.g. price 99
        /// at 15% loses 14 and sells for 85.
        /// </summary>
        public override int GetPrice()
        {
            int actualDiscount = Mathf.Clamp(discount, 0, 100);
            // The cast truncates the discounted amount, so any fraction stays on the price.
            int itemDiscount   = (int)((float)Inventory.price * (float)actualDiscount / 100.0f);
            return Inventory.price - itemDiscount;
        }
    }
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
            // Same percentage rule as ConsumableItem: clamp to 0..100, truncate the reduction.
            int actualDiscount = Mathf.Clamp(discount, 0, 100);
            int itemDiscount   = (int)((float)Furniture.price * (float)actualDiscount / 100.0f);
            return Furniture.price - itemDiscount;
        }
    }

    /// <summary>
    /// Base for buyable inventory entries. State drives the locked and sold-out overlays; a click
    /// forwards to the enclosing UIShopInventory.
    /// </summary>
    public class InventoryItem : ShopItem, IPointerClickHandler
    {
        public enum State { Normal, Locked, SoldOut }

        public State state;
        public int discount;

        public TMPro.TMP_Text costTxt;
        public UnityEngine.UI.Image icon;
        public RectTransform lockedTransform;
        public RectTransform soldTransform;
        public RectTransform selectedTransform;

        public string SavedataID { get; protected set; }

        /// <summary>
        /// selectedTransform is not touched here.
        /// </summary>
        public void SetState(State value)
        {
            this.state = value;
            lockedTransform.gameObject.SetActive(state == State.Locked);
            soldTransform.gameObject.SetActive(state == State.SoldOut);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            UIShopInventory shopInventory = GetComponentInParent<UIShopInventory>();
            if (shopInventory == null)
            {
                return;
            }

            shopInventory.SelectItem(this);
        }

        /// <summary>
        /// The base entry is free; typed subclasses compute their own discounted price.
        /// </summary>
        public virtual int GetPrice()
        {
            return 0;
        }
    }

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
            // Same percentage rule as the other item types.
            int actualDiscount = Mathf.Clamp(discount, 0, 100);
            int itemDiscount   = (int)((float)MusicSource.price * (float)actualDiscount / 100.0f);
            return MusicSource.price - itemDiscount;
        }
    }

    public class ShopItem : MonoBehaviour
    {
        /// <summary>
        /// Has no setter, so each subclass overrides it to report its own type.
        /// </summary>
        public virtual UIShop.ItemType ItemType { get; }
    }
}
