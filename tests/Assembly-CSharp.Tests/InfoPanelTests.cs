using System.Linq;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>A placed ride's info panel and the park's icon markers, from the game's start.</summary>
    public class InfoPanelTests : GameTest
    {
        /// <summary>The start, the tutorial skipped and its pack closed; the camera panned down to the entrance; the
        /// merry-go-round tapped in the build menu (it stands at the screen's centre, on the entrance row), dragged one row
        /// in, confirmed and the menu closed. The ride stands on tiles 32-33, 1-2, beside the entrance path, at (863, 676).</summary>
        private static ParkEntity StartAndBuildTheMerryGoRound()
        {
            StartToParkPastTheTutorial();
            BuildBesideTheEntrance("FlatRide_MerryGoRound");
            Engine.Send("ParkEntitySelectionView", "UI_CancelButton", null);
            Engine.Frames(5);
            ParkEntity ride = ParkManager.currentPark.GetParkEntitiesAsList().Single();
            Assert.True(ride.ConnectedToEntrance);
            for (int i = 0; i < 30 * 60 && ride.construction.GetBrick<BasicBrick>().CashFlowPresimulation == 0; i++) Engine.Frame();
            return ride;
        }

        /// <summary>Taps the ride twice: a first tap on a ride whose storage is filled enough collects it instead.</summary>
        private static void TapTheRide()
        {
            Engine.Touch(863, 676);
            Engine.Touch(863, 676);
            Engine.Frames(2);
        }

        private static void TimePasses(double minutes)
        {
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddMinutes(minutes));
            Engine.Seconds(3f);
        }

        private static string Shown(string name) => Engine.Find(name).GetComponent<Text>().text;

        [Fact]
        public void ATappedRidesPanelCollectsItsCashAndSavesThePriceSetWithTheSlider()
        {
            ParkEntity ride = StartAndBuildTheMerryGoRound();
            CollectableBrick brick = ride.construction.GetBrick<CollectableBrick>();
            TapTheRide();
            Assert.True(Engine.Find("infoPanelLarge").activeInHierarchy);
            Assert.Equal("1", Shown("levelText"));

            // Some minutes later the money bar shows the ride's cash; a tap on it collects it.
            TimePasses(10);
            int cash = Mathf.FloorToInt(brick.Cash);
            Assert.True(cash > 0);
            Assert.Equal(cash.ToString(), Shown("moneyBarCurrentCashText"));
            float coins = Wallet.Instance.SoftCurrency;
            Assert.True(Engine.Send("infoPanelLarge", "UI_MoneyBarPressed", null));
            Assert.Equal(coins + cash, Wallet.Instance.SoftCurrency);
            Assert.True(brick.Cash < 1f);
            Assert.Equal(cash.ToString(), Shown("CoinsCollectedUIFeedback(Clone)/amountText")); // its feedback shows, then goes
            Engine.Seconds(2f);
            Assert.Null(Engine.Find("CoinsCollectedUIFeedback(Clone)"));

            // Held and moved away from the paths, the ride hands over its cash, and earns nothing until it is moved back.
            TimePasses(1);
            cash = Mathf.FloorToInt(brick.Cash);
            Assert.True(cash > 0);
            coins = Wallet.Instance.SoftCurrency;
            Vector3 from = Camera.main.WorldToScreenPoint(ParkManager.currentParkManager.GetWorld()[32, 1].Get3DPosition());
            Vector3 to = Camera.main.WorldToScreenPoint(ParkManager.currentParkManager.GetWorld()[36, 4].Get3DPosition());
            Engine.Hold(863, 676);
            Engine.Drag(from.x, from.y, to.x, to.y);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Frames(10);
            Assert.False(ride.ConnectedToEntrance);
            Assert.Equal(coins + cash, Wallet.Instance.SoftCurrency);
            TimePasses(10);
            Engine.Hold(to.x, to.y);
            Engine.Drag(to.x, to.y, from.x, from.y);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Seconds(4);
            Assert.True(ride.ConnectedToEntrance);
            Assert.True(brick.Cash < 1f); // it fills again from its return
            TapTheRide();

            // The price panel's slider pushed to its end asks three times the default price; closing the panel sets it.
            Assert.True(Engine.Send("infoPanelLarge", "UI_PriceTuningButtonPressed", null));
            Engine.Find("priceSlider").GetComponent<Slider>().normalizedValue = 1f;
            Assert.True(Engine.Send("infoPanelLarge", "UI_OnPriceSliderValueChanged", null));
            int price = brick.GetDefaultPrice() * 3;
            Assert.Equal(price.ToString(), Shown("currentPriceText"));
            Assert.True(Engine.Send("infoPanelLarge", "UI_PriceTuningButtonPressed", null));
            Assert.Equal(price, brick.CurrentPrice);
            Assert.Empty(Engine.Exceptions);

            Engine.Frames(2);
            coins = Wallet.Instance.SoftCurrency;
            NewProcess();
            StartToPark();
            Assert.Equal(price, ParkManager.currentPark.GetParkEntitiesAsList().Single().construction.GetBrick<CollectableBrick>().CurrentPrice);
            Assert.Equal(coins, Wallet.Instance.SoftCurrency);
        }

        /// <summary>The colour card picked in the ride's colour view (Red) colours the ride's main part and is
        /// saved with the park, so a second start gives it back. The view, once closed, leaves the park taps working: a tap
        /// on the ground closes the panel.</summary>
        [Fact]
        public void AColourPickedInTheColourViewIsKeptAndParkTapsWorkOnceTheViewIsClosed()
        {
            StartAndBuildTheMerryGoRound();
            TapTheRide();
            Assert.True(Engine.Click("colorSelectionButton"));
            Pick("Color_Red", "ChangeColorView");
            Assert.True(Engine.Click("ChangeColorView/closeButton"));
            Engine.Frames(2);
            Engine.Touch(300, 300);
            Engine.Frames(2);
            Assert.Null(Engine.Find("infoPanelLarge"));
            Assert.Empty(Engine.Exceptions);

            NewProcess();
            StartToPark();
            ParkEntityComponent ride = ParkManager.currentPark.GetParkEntitiesAsList().Single().gameObject.GetComponent<ParkEntityComponent>();
            Assert.Equal("Color_Red", ride.GetCustomColorId(EntityColorParts.Main)); // what the park's next save writes
            Assert.Equal(((ColorData)CardDatabase.GetCardByIdentificationName("Color_Red")).GetCardColor(), ride.GetCustomColor(EntityColorParts.Main));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheEntrancesCashIsCollectedFromItsPanelAndItsMarkerAndABrokenRideIsRepairedFromItsMarker()
        {
            ParkEntity ride = StartAndBuildTheMerryGoRound();
            ParkEntrance entrance = ParkManager.currentPark.GetParkEntrance();
            BreakableBrick breakable = ride.construction.GetBrick<BreakableBrick>();

            // A tap before the entrance (the screen's lower half): its panel, whose money bar collects the entrance's cash.
            Engine.Touch(640, 200);
            Assert.True(Engine.Find("infoPanelParkEntrance").activeInHierarchy);
            TimePasses(5);
            int cash = Mathf.FloorToInt(entrance.Cash);
            Assert.True(cash > 0);
            float coins = Wallet.Instance.SoftCurrency;
            Assert.True(Engine.Send("infoPanelParkEntrance", "UI_MoneyBarPressed", null));
            Assert.Equal(coins + cash, Wallet.Instance.SoftCurrency);

            // A day later the ride's storage is full, and it breaks when it stays full another day; the entrance is full.
            // Their markers show.
            TimePasses(24 * 60);
            TimePasses(24 * 60);
            Assert.True(breakable.IsBroken);
            ParkEntityIconMarker[] markers = Object.FindObjectsOfType<ParkEntityIconMarker>();
            ParkEntityIconMarker broken = markers.Single(m => m.currentMarker == ParkEntityIconMarker.Marker.Broken);
            ParkEntityIconMarker full = markers.Single(m => m.currentMarker == ParkEntityIconMarker.Marker.CollectFull);
            Assert.True(broken.transform.Find("iconMarkerButton").gameObject.activeInHierarchy);
            Assert.True(full.transform.Find("iconMarkerButton").gameObject.activeInHierarchy);
            cash = Mathf.FloorToInt(entrance.Cash);
            coins = Wallet.Instance.SoftCurrency;
            Assert.True(Engine.Click("iconMarkerButton#1")); // the entrance's, the first
            Assert.Equal(coins + cash, Wallet.Instance.SoftCurrency);
            Engine.Seconds(4); // past its next cash update
            Assert.True(entrance.Cash < 1f); // it fills again from the collect, not from when it was last filled
            Assert.True(Engine.Click("iconMarkerButton")); // the ride's, the one left
            Assert.False(breakable.IsBroken);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The info panel's upgrade button opens the card's upgrade view, whose upgrade spends coins and
        /// duplicates, raises the card's level (saved) and with it the ride's stats; a second one, with too few duplicates
        /// left, is refused with its message.</summary>
        [Fact]
        public void TheInfoPanelsUpgradeButtonUpgradesTheRidesCard()
        {
            ParkEntity ride = StartAndBuildTheMerryGoRound();
            BaseCardData data = ride.parkEntityData;
            int merge = data.GetAmountToMerge(), cost = data.GetCostToMerge();
            CardPack pack = new CardPack(); // the duplicates an upgrade takes, as a pack gives them
            pack.AddCard(data, merge);
            pack.OpenPack();
            Card card = CardInventory.Instance.GetOwnedCardById(data.identificationName);
            int amount = card.amount;
            float coins = Wallet.Instance.SoftCurrency;
            int storage, capacity;
            ride.Storage(ride.Level, out storage);
            TapTheRide();
            Assert.True(Engine.Find("infoPanelLarge/upgradeButton").activeInHierarchy);

            Assert.True(Engine.Send("infoPanelLarge", "UI_UpgradeButtonPressed", null));
            Engine.Frames(2);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.InfoPanelView));
            Assert.True(Engine.Send("ParkEntityDataButton", "UI_UpgradeButton", null));
            Assert.Equal(2, card.Level);
            Assert.Equal(amount - merge, card.amount);
            Assert.Equal(coins - cost, Wallet.Instance.SoftCurrency);
            Assert.Equal((amount - merge).ToString(), Shown("amountText"));
            Assert.Equal(2, ride.Level);
            Assert.True(ride.Storage(ride.Level, out int upgraded) && upgraded > storage);
            // a second upgrade, too few duplicates left: refused, its message shown a while
            Assert.True(Engine.Send("ParkEntityDataButton", "UI_UpgradeButton", null));
            Assert.Equal("Not enough cards to upgrade.", Shown("ERROR/warningText"));
            Assert.Equal(2, card.Level);

            // Back in the park, the ride's panel shows its new level and capacity.
            Assert.True(Engine.Send("ParkEntityDataButton", "UI_CloseButton", null));
            Engine.Frames(2);
            TapTheRide();
            Assert.Equal("2", Shown("levelText"));
            ride.MaxCapacity(2, out capacity);
            Assert.Equal("0 / " + capacity, Shown("loadValueText"));
            Engine.Seconds(3f);
            Assert.Null(Engine.Find("ERROR")); // the message gone
            Assert.Empty(Engine.Exceptions);

            NewProcess();
            StartToPark();
            Assert.Equal(2, CardInventory.Instance.GetOwnedCardById(data.identificationName).Level);
        }
    }
}
