/*
 * Holds the whole savegame as one serializable object and stores it as JSON. SavegameData.Create
 * builds a fresh game state from the furniture, music, dialog-board and tutorial assets, and Clone
 * copies it so the copy's lists are separate from the source's. SavegameManager is a singleton
 * loaded from Resources: it reads its data when enabled, saves and deletes the file, and offers
 * helpers for stage progress, money and music unlocks. ShoppingData.PopulateNewItems rolls a shop
 * offer and a discount item by reading ownership from SavegameManager.Instance.data, so that
 * instance must be loaded before the shop is populated.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

using Grammarian.Gameplay;
using Grammarian.UI;
using Grammarian.Document;

namespace Grammarian
{
    /// <summary>
    /// Root of the JSON savegame; every field is public so JsonUtility can write and read it, and
    /// the nested structs below carry the state of each feature.
    /// </summary>
    [Serializable]
    public class SavegameData
    {
        public string playerName;
        public Gender playerGender;

        /// <summary>
        /// Stage IDs are strings such as "1.1"; StageInfo turns them into indices for progress
        /// arithmetic.
        /// </summary>
        public string currentStage;
        /// <summary>
        /// AddStage and SubtractStage keep this ID's index at or above the index of currentStage.
        /// </summary>
        public string unlockedBrief;

        public int apartmentIndex;
        public int money;
        public int levelsFailed;
        public float mood;
        public float stamina;

        public bool hasNewBriefing;

        public FurnitureData furnitureData;
        public ShoppingData shoppingData;

        public List<MusicData> musicData;
        public List<DialogData> dialogData;
        public List<TutorialData> tutorialData;
        public List<string> inventories;
        public TriviaData triviaData;
        public List<CGDocument.Consequence> news;
        public List<string> redeemedInventories;

        public ReminderTriggers reminderTriggers;

        /// <summary>
        /// Builds the starting state for a new game. Fixed scalars are set first, then every
        /// collection is allocated empty so later code can append without null checks, and the
        /// Populate region fills the lists from the assets. A null musicAssets or furnitureAssets
        /// leaves that list empty; arcwaveProject's boards are iterated directly.
        /// </summary>
        public static SavegameData Create(BriefingAssets briefingAssets, FurnitureAssets furnitureAssets, MusicAssets musicAssets, AW.Project arcwaveProject)
        {
            SavegameData dat = new SavegameData
            {
                currentStage = "1.1",
                unlockedBrief = "1.1",
                apartmentIndex = 0,
                money = 100,
                mood = 3,
                levelsFailed = 0,

                playerName = "Noam",
                playerGender = Gender.Male,

                stamina = 100,

                hasNewBriefing = true
            };

            #region furniture
            // FurnitureData is a struct, but dat.furnitureData is a field, so assigning its
            // members here changes the stored value rather than a copy.
            dat.furnitureData = new FurnitureData();
            dat.furnitureData.slotData = new List<FurnitureSlotData>();
            dat.furnitureData.stateData = new List<FurnitureStateData>();

            dat.furnitureData.giveaways = new List<FurnitureGiveaway>();
            // Two giveaway entries start with zero days, one for the coffee maker and one for the
            // cooker.
            dat.furnitureData.giveaways.Add(new FurnitureGiveaway { furnitureCategory = Gameplay.Furniture.Category.CoffeMaker, days = 0 });
            dat.furnitureData.giveaways.Add(new FurnitureGiveaway { furnitureCategory = Gameplay.Furniture.Category.Cooker, days = 0 });

            #endregion
            
            #region shopping
            dat.shoppingData = new ShoppingData();

            dat.shoppingData.moneySpentOnConsumables = 0;
            dat.shoppingData.moneySpentOnFurnitures = 0;
            dat.shoppingData.discountAmt = 0;
            // Placeholder consumable that stays in place until PopulateNewItems picks a real
            // discount item.
            dat.shoppingData.discountItem = new ShopItemData
            {
                itemType = UIShop.ItemType.Consumable,
                name = "",
                state = InventoryItem.State.Normal
            };
            dat.shoppingData.items = new List<ShopItemData>();
            dat.shoppingData.discountHistory = new List<int>();
            #endregion
            #region music
            dat.musicData = new List<MusicData>();
            #endregion
            #region dialog
            dat.dialogData = new List<DialogData>();
            #endregion
            #region tutorial
            dat.tutorialData = new List<TutorialData>();
            #endregion
            #region inventory
            dat.inventories = new List<string>();
            #endregion
            #region trivia
            dat.triviaData = new TriviaData
            {
                listOfTriviaIndex = new List<int>(),
                currentTriviaIndex = 0
            };
            #endregion

            dat.news = new List<CGDocument.Consequence>();

            dat.redeemedInventories = new List<string>();
            // Every reminder flag starts false.
            dat.reminderTriggers = ReminderTriggers.CreateNew();

            #region Populate

            if (musicAssets != null)
            {
                foreach (MusicAssets.Source src in musicAssets.sources)
                {
                    // Count is read before Add, so the first two tracks see 0 and 1 and start
                    // unlocked; the third sees 2, and it and every later track start locked.
                    dat.musicData.Add(new MusicData
                    {
                        title = src.title,
                        isUnlocked = dat.musicData.Count < 2
                    });
                }
            }

            // One slot per furniture category in enum order; the coffee maker starts at level 1
            // and every other category at level 0.
            foreach (Gameplay.Furniture.Category category in Enum.GetValues(typeof(Gameplay.Furniture.Category)))
            {
                dat.furnitureData.slotData.Add(new FurnitureSlotData
                {
                    category = category,
                    level = category == Gameplay.Furniture.Category.CoffeMaker ? 1 : 0
                });
            }
            if (furnitureAssets != null)
            {
                foreach (Gameplay.Furniture fur in furnitureAssets.furnitures)
                {
                    // One state entry per furniture asset, keyed by category and level; only
                    // coffee maker level 1 starts unlocked, which matches its slot level above.
                    dat.furnitureData.stateData.Add(new FurnitureStateData
                    {
                        category = fur.category,
                        level = fur.level,
                        isUnlocked = fur.category == Gameplay.Furniture.Category.CoffeMaker && fur.level == 1
                    });
                }
            }
        
            // One untriggered dialog entry per board, keyed by the board's realName.
            foreach (AW.Board board in arcwaveProject.boards)
            {
                dat.dialogData.Add(new DialogData
                {
                    boardName = board.realName,
                    isTriggered = false
                });
            }
            // Likewise, one untriggered entry per tutorial type.
            foreach (CanvasTutorial.Type type in Enum.GetValues(typeof(CanvasTutorial.Type)))
            {
                dat.tutorialData.Add(new TutorialData
                {
                    tutorialType = type,
                    isTriggered = false
                });
            }
            #endregion

            return dat;
        }

        #region Structs

        /// <summary>
        /// Copies the savegame so the result shares no lists with the source: each list is rebuilt
        /// and each nested struct uses its own Clone. CreateNewDataFromDefault relies on this so
        /// that editing data does not change defaultData's lists. The news entries are placed in a
        /// new list as they are.
        /// </summary>
        public SavegameData Clone()
        {
            return new SavegameData
            {
                playerName = playerName,
                playerGender = playerGender,

                currentStage = currentStage,
                unlockedBrief = unlockedBrief,

                apartmentIndex = apartmentIndex,
                money = money,
                levelsFailed = levelsFailed,
                mood = mood,
                stamina = stamina,

                hasNewBriefing = hasNewBriefing,

                furnitureData = furnitureData.Clone(),
                shoppingData = shoppingData.Clone(),

                musicData = new List<MusicData>(musicData),
                dialogData = new List<DialogData>(dialogData),
                tutorialData = new List<TutorialData>(tutorialData),
                inventories = new List<string>(inventories),

                triviaData = triviaData.Clone(),
                news = new List<CGDocument.Consequence>(news),
                redeemedInventories = new List<string>(redeemedInventories),
                reminderTriggers = reminderTriggers.Clone()
            };
        }

        /// <summary>
        /// Furniture ownership: slotData holds the level of each category, stateData the unlock
        /// flag for each category and level pair, and giveaways the pending free items.
        /// </summary>
        [Serializable]
        public struct FurnitureData
        {
            public List<FurnitureSlotData> slotData;
            public List<FurnitureStateData> stateData;
            public List<FurnitureGiveaway> giveaways;

            /// <summary>
            /// Rebuilds each list so the copy's lists are separate from this one; the elements are
            /// structs and are copied by value.
            /// </summary>
            public FurnitureData Clone()
            {
                return new FurnitureData
                {
                    slotData = new List<FurnitureSlotData>(slotData),
                    stateData = new List<FurnitureStateData>(stateData),
                    giveaways = new List<FurnitureGiveaway>(giveaways),
                };
            }
        }

        /// <summary>
        /// Shop state: the totals spent, the rolled item list, the single discounted item with its
        /// amount, and a history used to avoid repeating discount amounts.
        /// </summary>
        [Serializable]
        public struct ShoppingData
        {
            public int moneySpentOnConsumables;
            public int moneySpentOnFurnitures;
            public ShopItemData discountItem;
            public int discountAmt;

            public List<ShopItemData> items;
            public List<int> discountHistory;

            /// <summary>
            /// Empties the shop offer and resets the discount item to default values and the amount
            /// to zero; the spending totals and the discount history are kept.
            /// </summary>
            public void ClearItems()
            {
                items = new List<ShopItemData>();
                discountItem = new ShopItemData();
                discountAmt = 0;
            }

            /// <summary>
            /// Rolls a new offer of maxItem entries. Furniture and music get random shares weighted
            /// by how many unowned entries each has, consumables fill the rest, and a discount item
            /// is drawn last from what was not listed. Example: 4 unowned furniture and 3 unowned
            /// tracks give weights in 1..3 and 1..2. With weights 2 and 1 plus the fixed 1 for
            /// consumables the total is 4, so maxItem 8 yields 4 furniture, 2 music and 8 - 6 = 2
            /// consumables.
            /// </summary>
            public void PopulateNewItems(FurnitureAssets furnitureAssets, MusicAssets musicAssets, InventoryAssets inventoryAssets, string stageID, List<int> discountPattern, int maxItem)
            {
                items = new List<ShopItemData>();

                List<Gameplay.Furniture> furniturePools;
                List<Gameplay.Furniture> unownedFurnitures;

                List<MusicAssets.Source> musicPools;
                List<MusicAssets.Source> unownedMusics;

                InitializeFurniture(furnitureAssets, out furniturePools, out unownedFurnitures);
                InitializeMusic(musicAssets, stageID, out musicPools, out unownedMusics);

                // The int overload of Random.Range excludes its maximum, so a category with n
                // unowned entries gets a weight from 1 to n - 1, or 1 when n is 1; a category with
                // none gets weight 0.
                float furnitureCounter = unownedFurnitures.Count > 0 ? UnityEngine.Random.Range(1, unownedFurnitures.Count) : 0f;
                float musicCounter = unownedMusics.Count > 0 ? UnityEngine.Random.Range(1, unownedMusics.Count) : 0f;
                // Consumables always weigh 1, which keeps invTotal at least 1, so the divisions
                // below never divide by zero.
                float inventoryCounter = 1f;

                float invTotal = furnitureCounter + musicCounter + inventoryCounter;

                // The casts truncate, so shares round down; the remainder goes to consumables
                // through inventoryMax.
                int furnitureMax = (int)(furnitureCounter * maxItem / invTotal);
                int musicMax = (int)(musicCounter * maxItem / invTotal);

                for (int i = 0; i < furnitureMax; i++)
                {
                    // Stops early if there are fewer unowned pieces than the share; the unfilled
                    // slots then fall to consumables.
                    if (unownedFurnitures.Count <= 0)
                        break;
                    Gameplay.Furniture fur = unownedFurnitures[UnityEngine.Random.Range(0, unownedFurnitures.Count)];
                    items.Add(new ShopItemData
                    {
                        itemType = UIShop.ItemType.Furniture,
                        name = fur.displayName,
                        id = Guid.NewGuid().ToString(),
                        state = GetState(fur)
                    });
                    // Removing the pick keeps the same piece from being listed twice and keeps it
                    // out of the discount draw.
                    unownedFurnitures.Remove(fur);
                }

                for (int i = 0; i < musicMax; i++)
                {
                    if (unownedMusics.Count <= 0)
                        break;
                    MusicAssets.Source src = unownedMusics[UnityEngine.Random.Range(0, unownedMusics.Count)];
                    items.Add(new ShopItemData
                    {
                        itemType = UIShop.ItemType.Music,
                        name = src.title,
                        id = Guid.NewGuid().ToString(),
                        state = GetState(src)
                    });
                    unownedMusics.Remove(src);
                }

                // Counted from the items actually added, so consumables absorb both the truncation
                // and any early breaks.
                int inventoryMax = maxItem - items.Count;
                List<Gameplay.Inventory> inventories = inventoryAssets.GetUnlockedInventories(stageID);
                // Consumables are drawn with replacement, so the same one can appear several
                // times.
                for (int i = 0; i < inventoryMax; i++)
                {
                    Gameplay.Inventory inv = inventories[UnityEngine.Random.Range(0, inventories.Count)];
                    items.Add(new ShopItemData
                    {
                        itemType = UIShop.ItemType.Consumable,
                        name = inv.invName,
                        id = Guid.NewGuid().ToString(),
                        state = InventoryItem.State.Normal
                    });
                }

                // Receives the lists with the listed furniture and music already removed, so the
                // discount item never duplicates them.
                InitializeDiscountItems(inventories, unownedFurnitures, unownedMusics, discountPattern);
            }

            /// <summary>
            /// Splits the furniture assets by the savegame's unlock flags. Assets with no matching
            /// category and level entry are skipped. Locked pieces are reduced to the lowest level
            /// in each category, so only the next upgrade step is offered. Example: coffee maker
            /// level 1 unlocked and levels 2 and 3 locked yield owned [1] and unowned [2].
            /// </summary>
            private void InitializeFurniture(FurnitureAssets furnitureAssets, out List<Gameplay.Furniture> owned, out List<Gameplay.Furniture> unowned)
            {
                owned = new List<Gameplay.Furniture>();
                var unownedDict = new Dictionary<Gameplay.Furniture.Category, Gameplay.Furniture>();

                foreach (Gameplay.Furniture furniture in furnitureAssets.furnitures)
                {
                    // Ownership is read from the live savegame on the manager, not from this
                    // struct's own fields.
                    int index = SavegameManager.Instance.data.furnitureData.stateData.FindIndex(x => x.category == furniture.category && x.level == furniture.level);

                    if (index >= 0)
                    {
                        if (SavegameManager.Instance.data.furnitureData.stateData[index].isUnlocked)
                        {
                            owned.Add(furniture);
                        }
                        else
                        {
                            if (!unownedDict.ContainsKey(furniture.category))
                            {
                                unownedDict.Add(furniture.category, furniture);
                            }
                            else if (furniture.level < unownedDict[furniture.category].level)
                            {
                                unownedDict[furniture.category] = furniture;
                            }
                        }
                    }
                }

                unowned = new List<Gameplay.Furniture>();
                foreach (Gameplay.Furniture.Category cate in unownedDict.Keys)
                {
                    unowned.Add(unownedDict[cate]);
                }
            }

            private void InitializeMusic(MusicAssets musicAssets, string stageID, out List<MusicAssets.Source> owned, out List<MusicAssets.Source> unowned)
            {
                owned = new List<MusicAssets.Source>();
                unowned = new List<MusicAssets.Source>();

                // Before the stage at which music unlocks, both lists stay empty, which makes the
                // music weight zero in PopulateNewItems.
                if (StageInfo.Instance.GetIndex(stageID) < StageInfo.Instance.GetIndex(musicAssets.unlockStageID))
                {
                    return;
                }

                foreach (MusicAssets.Source src in musicAssets.sources)
                {
                    // Tracks with no savegame entry are left out of both lists.
                    int index = SavegameManager.Instance.data.musicData.FindIndex(x => x.title == src.title);
                    if (index >= 0)
                    {
                        if (SavegameManager.Instance.data.musicData[index].isUnlocked)
                        {
                            owned.Add(src);
                        }
                        else
                        {
                            unowned.Add(src);
                        }
                    }
                }
            }

            /// <summary>
            /// Picks one discount item from a random category. Consumables are always eligible;
            /// furniture needs an unowned piece the current apartment allows, and music needs an
            /// unowned track. The chosen piece or track is removed from its list.
            /// </summary>
            private void InitializeDiscountItems(List<Inventory> inventories, List<Gameplay.Furniture> unownedFurnitures, List<MusicAssets.Source> unownedMusics, List<int> discountPattern)
            {
                List<UIShop.ItemType> itemTypes = new List<UIShop.ItemType> { UIShop.ItemType.Consumable, UIShop.ItemType.Furniture, UIShop.ItemType.Music };

                if (unownedFurnitures != null)
                {
                    // Iterates backward so that RemoveAt does not shift entries that have not been
                    // checked yet.
                    for (int i = unownedFurnitures.Count - 1; i >= 0; i--)
                    {
                        // This filter also changes the caller's list, which is the same object.
                        if (SavegameManager.Instance.data.apartmentIndex < unownedFurnitures[i].minApartment)
                        {
                            unownedFurnitures.RemoveAt(i);
                        }
                    }
                }

                if (unownedFurnitures == null || unownedFurnitures.Count <= 0)
                {
                    itemTypes.Remove(UIShop.ItemType.Furniture);
                }
                if (unownedMusics == null || unownedMusics.Count <= 0)
                {
                    itemTypes.Remove(UIShop.ItemType.Music);
                }

                // The int overload excludes the maximum, so each remaining type is equally likely.
                UIShop.ItemType itemType = itemTypes[UnityEngine.Random.Range(0, itemTypes.Count)];

                switch (itemType)
                {
                    case UIShop.ItemType.Consumable:
                        // inventories is the unlocked consumable list built in PopulateNewItems.
                        Inventory inv = inventories[UnityEngine.Random.Range(0, inventories.Count)];
                        discountAmt = GetDiscountFromPattern(discountPattern);
                        discountItem = new ShopItemData
                        {
                            itemType = UIShop.ItemType.Consumable,
                            name = inv.invName,
                            id = Guid.NewGuid().ToString(),
                            state = InventoryItem.State.Normal
                        };
                        break;
                    case UIShop.ItemType.Furniture:
                        // Furniture is only chosen when this list has entries, so the draw always
                        // has something to pick.
                        Gameplay.Furniture fur = unownedFurnitures[UnityEngine.Random.Range(0, unownedFurnitures.Count)];
                        discountAmt = GetDiscountFromPattern(discountPattern);
                        discountItem = new ShopItemData
                        {
                            itemType = UIShop.ItemType.Furniture,
                            name = fur.displayName,
                            id = Guid.NewGuid().ToString(),
                            state = GetState(fur)
                        };
                        unownedFurnitures.Remove(fur);
                        break;
                    case UIShop.ItemType.Music:
                        MusicAssets.Source src = unownedMusics[UnityEngine.Random.Range(0, unownedMusics.Count)];
                        discountAmt = GetDiscountFromPattern(discountPattern);
                        discountItem = new ShopItemData
                        {
                            itemType = UIShop.ItemType.Music,
                            name = src.title,
                            id = Guid.NewGuid().ToString(),
                            state = GetState(src)
                        };
                        unownedMusics.Remove(src);
                        break;
                }
            }

            /// <summary>
            /// Shop state of a furniture piece: SoldOut once it is unlocked, Normal if the
            /// apartment index reaches minApartment, otherwise Locked. A piece with no savegame
            /// entry also counts as Locked.
            /// </summary>
            private InventoryItem.State GetState(Gameplay.Furniture furniture)
            {
                int index = SavegameManager.Instance.data.furnitureData.stateData.FindIndex(x => x.category == furniture.category && x.level == furniture.level);
                if (index >= 0)
                {
                    if (SavegameManager.Instance.data.furnitureData.stateData[index].isUnlocked)
                    {
                        return InventoryItem.State.SoldOut;
                    }
                    else
                    {
                        if (SavegameManager.Instance.data.apartmentIndex >= furniture.minApartment)
                        {
                            return InventoryItem.State.Normal;
                        }
                        else
                        {
                            return InventoryItem.State.Locked;
                        }
                    }
                }
                return InventoryItem.State.Locked;
            }

            private InventoryItem.State GetState(MusicAssets.Source musicSource)
            {
                int index = SavegameManager.Instance.data.musicData.FindIndex(x => x.title == musicSource.title);
                if (index >= 0)
                {
                    if (!SavegameManager.Instance.data.musicData[index].isUnlocked)
                    {
                        return InventoryItem.State.Normal;
                    }
                    else
                    {
                        return InventoryItem.State.Locked;
                    }
                }
                return InventoryItem.State.Locked;
            }

            /// <summary>
            /// Draws a discount amount from the pattern without repeats until every entry has been
            /// used. The history stored in SavegameManager.Instance's data is removed from a copy
            /// of the pattern. List.Remove drops one occurrence per history entry, so a value
            /// listed twice can come up twice. Example: pattern [10, 20, 20, 30] with history [20,
            /// 30] leaves [10, 20].
            /// </summary>
            private int GetDiscountFromPattern(List<int> discountPattern)
            {
                // With no pattern the fixed value 27 is returned and the history is left
                // unchanged.
                if (discountPattern == null || discountPattern.Count <= 0)
                {
                    return 27;
                }

                List<int> posibBuffer = new List<int>(discountPattern);

                // Remove all the posibillities according to the history
                foreach (int disc in SavegameManager.Instance.data.shoppingData.discountHistory)
                {
                    posibBuffer.Remove(disc);
                }

                // If the posibility is 0, means the history is already complete. Reset the history.
                if (posibBuffer.Count <= 0)
                {
                    SavegameManager.Instance.data.shoppingData.discountHistory = new List<int>();
                    posibBuffer = new List<int>(discountPattern);
                }

                // The pick is appended to the shared history so that later calls exclude it.
                int discountAmt = posibBuffer[UnityEngine.Random.Range(0, posibBuffer.Count)];
                SavegameManager.Instance.data.shoppingData.discountHistory.Add(discountAmt);
                return discountAmt;
            }

            /// <summary>
            /// Copies the lists so the clone does not share them; discountItem is a struct and is
            /// copied by value.
            /// </summary>
            public ShoppingData Clone()
            {
                return new ShoppingData
                {
                    moneySpentOnConsumables = moneySpentOnConsumables,
                    moneySpentOnFurnitures = moneySpentOnFurnitures,
                    items = new List<ShopItemData>(items),
                    discountItem = discountItem,
                    discountAmt = discountAmt,
                    discountHistory = new List<int>(discountHistory)
                };
            }
        }

        [Serializable]
        public struct TriviaData
        {
            public List<int> listOfTriviaIndex;
            public int currentTriviaIndex;

            public TriviaData Clone()
            {
                // A null list becomes an empty one in the copy, so the clone always has a list.
                List<int> newList = listOfTriviaIndex != null ? new List<int>(listOfTriviaIndex) : new List<int>();

                return new TriviaData
                {
                    currentTriviaIndex = currentTriviaIndex,
                    listOfTriviaIndex = newList
                };
            }
        }

        [Serializable]
        public struct ReminderTriggers
        {
            public bool hasUpgradedApartment;
            public bool hasBoughtFurniture;

            public bool upgradeApartment;
            public bool buyFurniture;
            public bool aboutStamina;
            public bool aboutMood;
            public bool lowStamina;
            public bool lowMood;
            public bool executeCombo;
            public bool useHint;
            public bool bruteAnswer;

            /// <summary>
            /// Every flag is false, the same as default(ReminderTriggers) but written out field by
            /// field.
            /// </summary>
            public static ReminderTriggers CreateNew()
            {
                return new ReminderTriggers
                {
                    hasUpgradedApartment = false,
                    hasBoughtFurniture = false,

                    upgradeApartment = false,
                    buyFurniture = false,
                    aboutStamina = false,
                    aboutMood = false,
                    lowStamina = false,
                    lowMood = false,
                    executeCombo = false,
                    useHint = false,
                    bruteAnswer = false
                };
            }
            
            /// <summary>
            /// ReminderTriggers holds only bools, so this gives the same result as a plain struct
            /// copy.
            /// </summary>
            public ReminderTriggers Clone()
            {
                return new ReminderTriggers
                {
                    hasUpgradedApartment = hasUpgradedApartment,
                    hasBoughtFurniture = hasBoughtFurniture,

                    upgradeApartment = upgradeApartment,
                    buyFurniture = buyFurniture,
                    aboutStamina = aboutStamina,
                    aboutMood = aboutMood,
                    lowStamina = lowStamina,
                    lowMood = lowMood,
                    executeCombo = executeCombo,
                    useHint = useHint,
                    bruteAnswer = bruteAnswer
                };
            }
        }

        [Serializable]
        public struct RatingData
        {
            public int lastRating;
            public int ratingCounter;
            public bool isDontAskAgain;
            public bool isDemoDone;
            /// <summary>
            /// isDemoDone is not set here and keeps its default of false.
            /// </summary>
            public static RatingData GetDefault()
            {
                return new RatingData
                {
                    isDontAskAgain = false,
                    lastRating = 0,
                    ratingCounter = 0
                };
            }
        }

        [Serializable]
        public struct DialogData
        {
            /// <summary>
            /// Matched to an AW board's realName.
            /// </summary>
            public string boardName;
            public bool isTriggered;
        }

        [Serializable]
        public struct FurnitureGiveaway
        {
            public Gameplay.Furniture.Category furnitureCategory;
            public int days;
        }

        [Serializable]
        public struct FurnitureSlotData
        {
            public Gameplay.Furniture.Category category;
            public int level;
        }

        [Serializable]
        public struct FurnitureStateData
        {
            public Gameplay.Furniture.Category category;
            public int level;
            public bool isUnlocked;
        }

        [Serializable]
        public struct MusicData
        {
            /// <summary>
            /// Matched to a MusicAssets source by its title.
            /// </summary>
            public string title;
            public bool isUnlocked;
        }

        [Serializable]
        public struct ShopItemData
        {
            public UIShop.ItemType itemType;
            public InventoryItem.State state;
            public string name;
            /// <summary>
            /// A fresh GUID is made for each rolled entry, so repeated consumables still get
            /// distinct ids.
            /// </summary>
            public string id;
        }

        [Serializable]
        public struct TutorialData
        {
            public CanvasTutorial.Type tutorialType;
            public bool isTriggered;
        }

        #endregion
    }



    /// <summary>
    /// Singleton asset that owns the live savegame. Instance loads it lazily from a Resources asset
    /// named SavegameManager, and loading the asset runs OnEnable, which reads the file into data.
    /// </summary>
    public class SavegameManager : ScriptableObject
    {
        #region Statics

        static SavegameManager m_instance;
        public static SavegameManager Instance
        {
            get
            {
                // The asset is cached after the first load; Resources.Load returns null if no such
                // asset exists.
                if (m_instance == null)
                {
                    m_instance = Resources.Load<SavegameManager>("SavegameManager");
                }

                return m_instance;
            }
        }

        #endregion

        /// <summary>
        /// Template for new games, copied by CreateNewDataFromDefault.
        /// </summary>
        public SavegameData defaultData;
        /// <summary>
        /// File name, resolved to a full location by GetSaveDataPath.
        /// </summary>
        public string path;
        /// <summary>
        /// When false, Save only logs a warning; Load and DeleteSavegame do not check it.
        /// </summary>
        public bool enable;
        /// <summary>
        /// Live state read by gameplay and by ShoppingData's helpers through Instance.
        /// </summary>
        public SavegameData data;

        /// <summary>
        /// If no file exists, data keeps whatever the asset itself serialized.
        /// </summary>
        void OnEnable()
        {
            Load();
        }

        /// <summary>
        /// Starts a new game: clones the template so gameplay edits leave defaultData's lists
        /// untouched, then writes the result to disk.
        /// </summary>
        public void CreateNewDataFromDefault()
        {
            this.data = this.defaultData.Clone();
            this.Save();
        }

        public bool Save()
        {
            if (!enable)
            {
                Debug.LogWarning("Save Game function is disabled. Open \"Grammarian/Save Game Manager\" to change the settings");
                return false;
            }
            try
            {
                // Pretty-printed JSON; any IO error is logged and reported as false rather than
                // thrown.
                string strData = JsonUtility.ToJson(data, true);
                File.WriteAllText(GetPath(), strData);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning(e.ToString());
                return false;
            }
        }

        public bool Load()
        {
            try
            {
                // A missing file returns false and leaves data unchanged; unreadable JSON is
                // logged and also returns false.
                if (File.Exists(GetPath()))
                {
                    string strData = File.ReadAllText(GetPath());
                    data = JsonUtility.FromJson<SavegameData>(strData);
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Debug.LogWarningFormat("Failed to load the data. Please create new save data!\n{0}", e.ToString());
                return false;
            }
        }

        string GetPath()
        {
            return GetSaveDataPath(path);
        }

        /// <summary>
        /// In builds the file sits under persistentDataPath; in the editor it sits under the
        /// working directory, and only the file-name part of fileName is used there, so any folder
        /// in it is dropped. TextSettings uses this method too.
        /// </summary>
        public static string GetSaveDataPath(string fileName)
        {
            if (!Application.isEditor)
                return Path.Combine(Application.persistentDataPath, fileName);
            else
                return Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileName(fileName));
        }

        #region News

        public bool HasNews
        {
            get
            {
                // True only when the news list exists and has at least one entry.
                return data.news != null && data.news.Count > 0;
            }
        }

        #endregion

        #region Stages

        /// <summary>
        /// Advances one stage index, clamped to the last stage, and raises unlockedBrief to it if
        /// it lags behind. Example: current index 3 and unlocked index 2 become 4 and 4; at the
        /// maximum index both stay where they are.
        /// </summary>
        public void AddStage()
        {
            int currentStageIndex = StageInfo.Instance.GetIndex(data.currentStage);
            currentStageIndex = Mathf.Clamp(++currentStageIndex, 0, StageInfo.Instance.GetMaxStageIndex());
            data.currentStage = StageInfo.Instance.GetBriefingID(currentStageIndex);

            int unlockedIndex = StageInfo.Instance.GetIndex(data.unlockedBrief);
            unlockedIndex = Mathf.Max(unlockedIndex, currentStageIndex);
            data.unlockedBrief = StageInfo.Instance.GetBriefingID(unlockedIndex);
        }

        /// <summary>
        /// Steps back one index, clamped at 0. unlockedBrief is never lowered, so indices 4 and 4
        /// become 3 and 4.
        /// </summary>
        public void SubtractStage()
        {
            int currentStageIndex = StageInfo.Instance.GetIndex(data.currentStage);
            currentStageIndex = Mathf.Clamp(--currentStageIndex, 0, StageInfo.Instance.GetMaxStageIndex());
            data.currentStage = StageInfo.Instance.GetBriefingID(currentStageIndex);

            int unlockedIndex = StageInfo.Instance.GetIndex(data.unlockedBrief);
            unlockedIndex = Mathf.Max(unlockedIndex, currentStageIndex);
            data.unlockedBrief = StageInfo.Instance.GetBriefingID(unlockedIndex);
        }

        #endregion

        public bool MaxStageReached()
        {
            // Compares the stage IDs as strings against StageInfo's last briefing ID.
            return data.currentStage == StageInfo.Instance.GetMaxBriefingID();
        }

        /// <summary>
        /// Returns true only when a file existed and was deleted; errors are logged and return
        /// false. The data in memory is not changed.
        /// </summary>
        public bool DeleteSavegame()
        {
            try
            {
                string path = GetPath();
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
            return false;
        }

        public void AddMoney(int value)
        {
            // Adds or subtracts with a floor of 0, so money 30 with value -50 becomes 0.
            data.money = Mathf.Max(data.money + value, 0);
        }

        public bool IsMusicUnlocked(string title)
        {
            int index = data.musicData.FindIndex(x => x.title == title);
            // Returns false for unknown titles as well as for locked ones.
            return index >= 0 && data.musicData[index].isUnlocked;
        }

        public List<string> GetUnlockedMusicTitles()
        {
            List<string> titles = new List<string>();
            List<SavegameData.MusicData> unlocked = data.musicData.FindAll(x => x.isUnlocked);
            foreach (SavegameData.MusicData md in unlocked)
            {
                titles.Add(md.title);
            }

            return titles;
        }

        /// <summary>
        /// MusicData is a struct and the list indexer returns a copy, so the entry is copied,
        /// changed and written back. Unknown titles are ignored.
        /// </summary>
        public void SetMusicData(string title, bool isUnlocked)
        {
            int index = data.musicData.FindIndex(x => x.title == title);
            if (index >= 0)
            {
                SavegameData.MusicData dat = data.musicData[index];
                dat.isUnlocked = isUnlocked;
                data.musicData[index] = dat;
            }
        }
    }

}
