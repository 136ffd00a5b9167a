/*
 * Checks the save rules on a bare reset engine without a scene. A save written to the data folder
 * reads back, and deletion removes it. Stages step within the stage list while the unlocked
 * briefing only grows. The default save matches what Create builds from the resource assets, and
 * the shop picks new stock by set rules.
 */
using System.Collections.Generic;
using System.Linq;
using Grammarian.Gameplay;
using Grammarian.UI;
using UnityEngine;
using Xunit;

namespace Grammarian.Tests
{
    public class SaveRulesTests : EngineTest
    {
        [Fact]
        public void SaveThenLoadRoundTripsThroughTheDataFolder()
        {
            SavegameManager save = SavegameManager.Instance;
            // A fresh data folder holds no save, so Load fails.
            Assert.False(save.Load());
            save.CreateNewDataFromDefault();
            save.data.playerName = "Ayu";
            save.data.money = 321;
            save.data.furnitureData.slotData[0] = new SavegameData.FurnitureSlotData { category = Furniture.Category.Bed, level = 2 };
            Assert.True(save.Save());

            // Clearing the data in memory forces the values below to come from the file.
            save.data = null;
            Assert.True(save.Load());
            Assert.Equal("Ayu", save.data.playerName);
            Assert.Equal(321, save.data.money);
            Assert.Equal(2, save.data.furnitureData.slotData[0].level);
            // The default data keeps its own player name, so the edits to data did not reach it.
            Assert.Equal("Noam", save.defaultData.playerName);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DataDir, "savegame.json")));

            Assert.True(save.DeleteSavegame());
            // After deletion Load fails again.
            Assert.False(save.Load());
        }

        [Fact]
        public void StagesMoveWithinStageInfoAndUnlockOnlyGrows()
        {
            SavegameManager save = SavegameManager.Instance;
            save.CreateNewDataFromDefault();
            // Stepping back from the first stage leaves it at 1.1.
            save.SubtractStage();
            Assert.Equal("1.1", save.data.currentStage);

            // Three steps go from 1.1 through 1.2 and 1.3 to 2.1; stepping back then gives 1.3
            // while the unlocked briefing stays at 2.1.
            save.AddStage();
            save.AddStage();
            save.AddStage();
            Assert.Equal("2.1", save.data.currentStage);
            save.SubtractStage();
            Assert.Equal("1.3", save.data.currentStage);
            Assert.Equal("2.1", save.data.unlockedBrief);

            // Five steps from 1.3 pass 2.1, 2.2 and 2.3 and then stay at the last stage.
            for (int i = 0; i < 5; i++) save.AddStage();
            Assert.Equal("2.3", save.data.currentStage);
            Assert.True(save.MaxStageReached());
        }

        [Fact]
        public void DefaultSaveIsWhatCreateBuildsFromTheAssets()
        {
            SavegameData built = SavegameData.Create(Resources.Load<BriefingAssets>("BriefingAssets"), Resources.Load<FurnitureAssets>("FurnitureAssets"),
                Resources.Load<MusicAssets>("MusicAssets"), Resources.Load<AW.Project>("Arcweave/Project"));
            // Comparing the JSON of both covers every serialised field at once.
            Assert.Equal(JsonUtility.ToJson(built), JsonUtility.ToJson(SavegameManager.Instance.defaultData));
        }

        /// <summary>
        /// Builds a named prefab, adds the component and lets set configure it; c stays null unless
        /// BuildPrefab runs the callback before returning.
        /// </summary>
        static T Prefab<T>(string name, System.Action<T> set) where T : Component
        {
            T c = null;
            Engine.BuildPrefab(name, go => { c = go.AddComponent<T>(); set(c); });
            return c;
        }

        [Fact]
        public void ShopStockFillsWithUnownedItemsAndOneDiscount()
        {
            SavegameManager save = SavegameManager.Instance;
            save.CreateNewDataFromDefault();
            var furniture = ScriptableObject.CreateInstance<FurnitureAssets>();
            furniture.furnitures = new List<Furniture>
            {
                Prefab<Furniture>("Bed1", f => { f.category = Furniture.Category.Bed; f.level = 1; f.displayName = "Bed"; }),
                Prefab<Furniture>("Bed2", f => { f.category = Furniture.Category.Bed; f.level = 2; f.displayName = "Big bed"; }),
                Prefab<Furniture>("Coffee1", f => { f.category = Furniture.Category.CoffeMaker; f.level = 1; f.displayName = "Coffee"; }),
            };
            // Of the furniture, only the coffee maker starts unlocked.
            save.data.furnitureData.stateData = furniture.furnitures.Select(f => new SavegameData.FurnitureStateData { category = f.category, level = f.level, isUnlocked = f.category == Furniture.Category.CoffeMaker }).ToList();
            var music = ScriptableObject.CreateInstance<MusicAssets>();
            music.unlockStageID = "1.1";
            music.sources = new List<MusicAssets.Source> { new MusicAssets.Source { title = "Rain" }, new MusicAssets.Source { title = "Sun" } };
            // Rain is already unlocked and Sun is not.
            save.data.musicData = new List<SavegameData.MusicData> { new SavegameData.MusicData { title = "Rain", isUnlocked = true }, new SavegameData.MusicData { title = "Sun" } };
            var inventory = ScriptableObject.CreateInstance<InventoryAssets>();
            inventory.inventories = new List<Inventory> { Prefab<Inventory>("Coffee cup", i => i.invName = "Coffee cup") };

            SavegameData.ShoppingData shop = save.data.shoppingData;
            // Fills the stock for stage 1.1 with six items, taking the discount from 10 and 20.
            shop.PopulateNewItems(furniture, music, inventory, "1.1", new List<int> { 10, 20 }, 6);

            Assert.Equal(6, shop.items.Count);
            var furnitureNames = shop.items.Where(i => i.itemType == UIShop.ItemType.Furniture).Select(i => i.name).ToList();
            // The owned coffee maker and the level-2 bed stay out, so the level-1 bed is the only
            // furniture offered.
            Assert.Equal(new[] { "Bed" }, furnitureNames);
            // Locked Sun appears once, while unlocked Rain is left out.
            Assert.Single(shop.items, i => i.name == "Sun");
            Assert.DoesNotContain(shop.items, i => i.name == "Rain" || i.name == "Coffee" || i.name == "Big bed");
            Assert.Contains(shop.discountAmt, new[] { 10, 20 });
            // The chosen discount is recorded once in the history.
            Assert.Equal(new[] { shop.discountAmt }, save.data.shoppingData.discountHistory);
            Assert.Equal(6, shop.items.Select(i => i.id).Distinct().Count());
        }
    }
}
