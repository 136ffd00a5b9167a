/*
 * Spends evenings at home with a known shop stock and checks buying. Discount and furniture prices
 * come off money, and bought items reach the bag, the save and the room. Buying is refused for too
 * little money or a full bag, and a discount whose item no longer exists does not break the stock.
 * The tests also cover moving apartment under the demo limit, using bag items and the music
 * player. ShopEvening seeds the save before continuing at stage 1.1, and its optional edit runs
 * last so it can override the seeded values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grammarian.Gameplay;
using Grammarian.UI;
using UnityEngine;
using Xunit;

namespace Grammarian.Tests
{
    public class ShopTests : HostTest
    {
        /// <summary>
        /// Shop entries use their name as id and start in the Normal state.
        /// </summary>
        static SavegameData.ShopItemData Item(UIShop.ItemType type, string name) =>
            new SavegameData.ShopItemData { itemType = type, name = name, id = name, state = InventoryItem.State.Normal };

        /// <summary>An evening with a known shop stock: Coffee, Old TV and Red Pen, and Chocolate at 20% off.</summary>
        void ShopEvening(int money, System.Action<SavegameData> edit = null) => ContinueAt("1.1", d =>
        {
            d.money = money;
            d.shoppingData.items = new List<SavegameData.ShopItemData> { Item(UIShop.ItemType.Consumable, "Coffee"), Item(UIShop.ItemType.Furniture, "Old TV"), Item(UIShop.ItemType.Music, "Red Pen") };
            d.shoppingData.discountItem = Item(UIShop.ItemType.Consumable, "Chocolate");
            d.shoppingData.discountAmt = 20;
            edit?.Invoke(d);
        });

        [Fact]
        public void BuyingTheDiscountAndAFurnitureTakesTheirPriceAndLandsInBagSaveAndRoom()
        {
            // Starting money of 300 and 900 already spent on furniture set up the checks below.
            ShopEvening(300, d => d.shoppingData.moneySpentOnFurnitures = 900);
            Run("click shopButton", "click itemsButton", "click discountConsumable", "click purchaseButton");
            Assert.Contains("Buy Chocolate?", Screen());
            Run("click yesButton");
            // The discounted chocolate takes 10, leaving 290.
            Assert.Equal(290, SavegameManager.Instance.data.money);
            Assert.Equal(new[] { "Chocolate" }, SavedGame().inventories);

            Run("click furniturePrefab(Clone)", "click purchaseButton", "click yesButton", "click backButton", "click backButton", "wait 1");
            SavegameData saved = SavedGame();
            // The TV takes 150 more, leaving 140; it unlocks TV level 1 and appears in the room.
            Assert.Equal(140, saved.money);
            Assert.True(saved.furnitureData.stateData.Single(s => s.category == Furniture.Category.TV && s.level == 1).isUnlocked);
            Assert.Contains("TV1", ActiveFurniture());
            // The furniture spending total grows from 900 by the TV's 150 to 1050.
            Assert.Contains("\"event\":\"spend_furniture\",\"total_spent\":1050", File.ReadAllText(Path.Combine(DataDir, "analytics.log")));
        }

        [Fact]
        public void BuyingIsRefusedWithoutTheMoneyOrWithAFullBag()
        {
            // Starts with 5 money and three items in the bag.
            ShopEvening(5, d => d.inventories = new List<string> { "Coffee", "Noodles", "Chocolate" });
            Run("click bagButton", "click closeButton", "click shopButton", "click itemsButton", "click consumablePrefab(Clone)", "click purchaseButton");
            // With 5 money the coffee is refused.
            Assert.Contains("You don't have enough money for this.", Screen());
            Run("click okButton");

            SavegameManager.Instance.data.money = 100;
            // At 100 the coffee is bought for 10, filling the bag to four, so the discounted
            // chocolate is refused and money stays at 90.
            Run("click purchaseButton", "click yesButton", "click discountConsumable", "click purchaseButton");
            Assert.Contains("Your bag has no room for another item.", Screen());
            Assert.Equal((90, 4), (SavegameManager.Instance.data.money, SavegameManager.Instance.data.inventories.Count));
        }

        [Fact]
        public void AFurnitureBoughtWhileTheLastOnePopsInAlsoPopsIn()
        {
            ShopEvening(300, d => d.shoppingData.items.Add(Item(UIShop.ItemType.Furniture, "Cactus")));
            // The #1 and #2 suffixes tell the two same-named furniture entries apart, and the shop
            // is left between the two purchases.
            Run("click shopButton", "click itemsButton", "click furniturePrefab(Clone)#1", "click purchaseButton", "click yesButton", "click backButton", "click backButton",
                "click shopButton", "click itemsButton", "click furniturePrefab(Clone)#2", "click purchaseButton", "click yesButton", "click backButton", "click backButton", "wait 1");
            // Both bought pieces are active next to the coffee maker.
            Assert.Equal("CoffeMaker1,TV1,Plants1", ActiveFurniture());
        }

        [Fact]
        public void ADiscountWhoseItemIsGoneShowsNoDiscountAndTheStockStillSells()
        {
            ShopEvening(300, d => d.shoppingData.discountItem = Item(UIShop.ItemType.Furniture, "Gone TV"));
            Run("click shopButton", "click itemsButton", "click consumablePrefab(Clone)", "click purchaseButton", "click yesButton");
            // The stock still sells with a dangling discount item, and no null reference error is
            // logged.
            Assert.DoesNotContain(Log, l => l.Contains("NullReferenceException"));
            Assert.DoesNotContain("discountFurniture", Screen());
            Assert.Equal(new[] { "Coffee" }, SavedGame().inventories);
        }

        [Fact]
        public void MovingApartmentOpensTheNewOneAndTheDemoKeepsItsLimit()
        {
            // With 500 money and the demo flag, apartment 3 is refused.
            ShopEvening(500);
            Setting("m_enableDemo", true);
            Run("click shopButton", "click apartmentsButton", "click apartment3/moveButton");
            Assert.Contains("This apartment is not in the demo.", Screen());
            Run("click okButton", "click apartment2/moveButton", "click yesButton");
            // JustMoveIn is set by the move and cleared once the new apartment has loaded.
            Assert.True(FurnitureManager.JustMoveIn);
            Run("wait 3");
            Assert.StartsWith("scene Apartment2", Screen());
            // The move costs 400, leaving 100, and index 1 is the second apartment.
            Assert.Equal((100, 1), (SavedGame().money, SavedGame().apartmentIndex));
            Assert.False(FurnitureManager.JustMoveIn);
        }

        [Fact]
        public void UsingItemsFromTheBagChangesThePlayerAndUsesThemUp()
        {
            // Starting at stamina 50 and mood 2, using the coffee and chocolate ends at 65 and
            // 2.5.
            ContinueAt("1.1", d => { d.inventories = new List<string> { "Coffee", "Chocolate", "Hourglass" }; d.stamina = 50; d.mood = 2; });
            Run("click bagButton");
            // The shop button is hidden while the bag is open.
            Assert.DoesNotContain("button CanvasPlayer/shopButton", Screen());
            Run("click Coffee(Clone)", "click useButton", "click Chocolate(Clone)", "click useButton", "click Hourglass(Clone)", "click useButton", "click closeButton");
            Assert.Equal((65f, 2.5f), (Active<PlayerManager>().stamina, Active<PlayerManager>().mood));
            // The hourglass slows only the office clock, so at home it stays in the bag.
            Assert.Equal(new[] { "Hourglass" }, SavegameManager.Instance.data.inventories);
        }

        [Fact]
        public void TheMusicPlayerFollowsTheUnlockedTracks()
        {
            ContinueAt("1.1");
            MusicManager music = Active<MusicManager>();
            Run("click musicButton", "click musicNextButton");
            string first = music.CurrentTrack.title;
            // The first track after next is one of the two unlocked ones and is announced in the
            // music notice.
            Assert.Contains(first, new[] { "Morning Coffee", "Deadline" });
            Assert.Contains($"musicNotif/titleText: {first} - The Clerks", Screen());
            Run("click musicNextButton");
            // Next then previous returns to the first track, and pause and play stop and start the
            // active source.
            Assert.NotEqual(first, music.CurrentTrack.title);
            Run("click musicPreviousButton");
            Assert.Equal(first, music.CurrentTrack.title);
            Run("click musicPauseButton");
            Assert.False(music.ActiveSource.isPlaying);
            Run("click musicPlayButton");
            Assert.True(music.ActiveSource.isPlaying);
        }
    }
}
