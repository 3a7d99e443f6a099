using System.IO;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    public class StartTests : GameTest
    {
        class ParkEnteredObserver : IEventObserver
        {
            public bool entered;
            public void HandleEvent(System.IComparable gameEvent, object data)
            {
                if ((GameStateEvent)gameEvent == GameStateEvent.ParkEntered) entered = true;
            }
        }

        [Fact]
        public void TheStartRunsFromTheSplashToTheParkWithTheMainHUD()
        {
            Engine.Start();
            var observer = new ParkEnteredObserver();
            EventSystem.Register(observer, typeof(GameStateEvent));

            for (int frame = 0; frame < 30 * 60 && !observer.entered; frame++) Engine.Frame();

            Assert.True(observer.entered);
            Assert.Equal("Park", SceneManager.GetActiveScene().name);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.MainHUDView));
            Assert.Empty(Engine.Exceptions);
        }

        private static void EnterPark()
        {
            Engine.Start();
            for (int i = 0; i < 30 * 120 && !(ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark); i++)
                Engine.Frame();
            Assert.True(ParkManager.currentPark != null && ParkManager.currentPark.IsCurrentlyInPark);
        }

        [Fact]
        public void AFirstStartSavesTheParkAndASecondStartLoadsItBack()
        {
            EnterPark();
            Engine.Send("Tutorial", "UI_Skip", null);
            Engine.Seconds(2f);
            Engine.Send("CardOpening(Clone)", "UI_Close", null);
            // The build menu's first card (a ride), tapped, then confirmed.
            string ride = CardDatabase.RideDatabase[0].identificationName;
            Engine.Send("MainHUDView", "UI_BuildButton", null);
            Engine.Seconds(1f);
            Assert.True(Engine.Send("peDataListElementPrefab_" + ride, "UI_OnClick", null));
            Engine.Seconds(1f);
            Assert.True(Engine.Send("ParkEditorView", "UI_ConfirmButton", null));
            Engine.Seconds(2f);
            Assert.Empty(Engine.Exceptions);
            foreach (string file in new[] { "Park.gd", "Account.gd", "CardInventory.gd" })
                Assert.True(File.Exists(Path.Combine(DataFolder, "SaveFolder", file)), file);

            // A second start in the same data folder, as a new process.
            Engine.Reset();
            ResetStatics(typeof(EventSystem).Assembly);
            ResetStatics(typeof(StandIn.PluginRunner).Assembly);
            EnterPark();

            Assert.Contains(ParkManager.currentPark.GetParkEntitiesAsList(), e => e.parkEntityData.identificationName == ride);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
