/*
 * Holds the inventory item definitions and which stage unlocks which items, and works out what is
 * available at a given stage. Items named in no unlock entry are available from the start. The
 * rest unlock when the given stage's index in StageInfo is at or past their entry's stage. A
 * separate query lists the items unlocked at exactly one stage that the save data does not yet
 * mark as redeemed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Stage;

namespace Grammarian.Gameplay
{
    public class InventoryAssets : ScriptableObject
    {
        [System.Serializable]
        public struct UnlockData
        {
            public string stageID;
            public List<Inventory> inventories;
        }
        public Inventory emptyInventory;
        public List<Inventory> inventories;
        public List<UnlockData> unlockData;

        /// <summary>
        /// Get the inventories unlocked from the start of the game until the <b>given stage</b>.
        /// </summary>
        /// <param name="stageID">The stage</param>
        public List<Inventory> GetUnlockedInventories(string stageID)
        {
            var listInvs = new List<Inventory>(GetUnassignedInventories());
            //Level
            int indStage = StageInfo.Instance.GetIndex(stageID);
            foreach(var unlock in unlockData)
            {
                int indUnlock = StageInfo.Instance.GetIndex(unlock.stageID);
                // Compares positions in the stage order, not ids: with the stage at index 3,
                // entries for stages at indices 0 to 3 all count. An item listed under several
                // qualifying entries is added once for each.
                if(indStage >= indUnlock)
                {
                    listInvs.AddRange(unlock.inventories);
                }
            }
            //Record all unlocked inventories
            return listInvs;
        }

        /// <summary>
        /// Returns a list of Inventories that aren't assigned to any levels
        /// </summary>
        List<Inventory> GetUnassignedInventories()
        {
            var listInvs = new List<Inventory>();
            foreach (var inventory in inventories)
            {
                // An item counts as assigned if any unlock entry lists it, and it then becomes
                // available only through that entry.
                int ind = unlockData.FindIndex(x => x.inventories.Contains(inventory));
                if (ind < 0)
                {
                    listInvs.Add(inventory);
                }
            }
            return listInvs;
        }

        public List<Inventory> GetNewlyUnlockedInventories(string stageID)
        {
            var listInvs = new List<Inventory>();
            //Level
            foreach (var unlock in unlockData)
            {
                // Unlocks tied to the first stage in StageInfo are never reported as new.
                if(unlock.stageID == stageID && stageID != StageInfo.Instance.data[0].stringID)
                {
                    foreach(var inventory in unlock.inventories)
                    {
                        if (!AlreadyRedeemed(inventory.invName))
                        {
                            listInvs.Add(inventory);
                        }
                    }
                }
            }
            return listInvs;
        }

        bool AlreadyRedeemed(string inventoryName)
        {
            // A null redeemed list is treated as nothing redeemed.
            return SavegameManager.Instance.data.redeemedInventories != null && 
                SavegameManager.Instance.data.redeemedInventories.Contains(inventoryName);
        }
    }
}
