/*
 * Furniture that hands the player an inventory item every interval applications of its effect.
 * Each ApplyEffect call finds or creates this category's giveaway counter in the save data and
 * increments its day count. When the count reaches interval, it either adds the item and resets
 * the count, or, if the inventory is full, plays a sound and shows a failure popup while keeping
 * the count. Any exception is logged as a warning, and the method returns false in every case.
 */
using System;
using UnityEngine;
using Grammarian.UI;

namespace Grammarian.Gameplay
{
    public class ItemFurniture : Furniture
    {
        public Inventory item;
        public int interval;
        public AudioReferer ItemAppliedSound = null;
        public AudioReferer itemFullSound = null;

        public override bool ApplyEffect()
        {
            try
            {
                int index = SavegameManager.Instance.data.furnitureData.giveaways.FindIndex(x => x.furnitureCategory == this.category);
                // Counters are keyed by category; the first call for a category appends one that
                // starts at 0.
                if(index < 0)
                {
                    var giveaway = new SavegameData.FurnitureGiveaway
                    {
                        furnitureCategory = this.category,
                        days = 0
                    };
                    SavegameManager.Instance.data.furnitureData.giveaways.Add(giveaway);
                    index = SavegameManager.Instance.data.furnitureData.giveaways.Count - 1;
                }
                //update days
                var furniture = SavegameManager.Instance.data.furnitureData.giveaways[index];
                // With interval 3 and a new counter, the third call brings days to 3 and grants
                // the item, setting days back to 0.
                furniture.days++;
                //check day interval
                if (furniture.days >= interval)
                {
                    //grant item
                    var player = CanvasPlayer.GetActiveObject();
                    // When the inventory is full, days is not reset, so each later call retries
                    // the grant until space is free.
                    if (player.inventoryUI.IsFull)
                    {
                        //player has no space
                        itemFullSound?.Play();
                        player.popupWindow.Show(
                            PopupMessageAssets.Instance.giveawayFailure
                            .ReplaceMessage("[item]", item.invName)
                            .ReplaceMessage("[furniture]", displayName));
                    }
                    else
                    {   //player still has space
                        SavegameManager.Instance.data.inventories.Add(item.invName);
                        //reset days
                        furniture.days = 0;
                        //item applied
                        ItemAppliedSound?.Play();
                        player.popupWindow.Show(
                            PopupMessageAssets.Instance.giveawaySuccess
                            .ReplaceMessage("[item]", item.invName)
                            .ReplaceMessage("[furniture]", displayName));
                    }
                }
                // Writing the entry back stores the new day count in the save list for both
                // branches.
                SavegameManager.Instance.data.furnitureData.giveaways[index] = furniture;
            }
            catch(Exception e)
            {
                Debug.LogWarning(e.ToString());
            }
            return false;
        }
    }
}
