using System.IO;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.ParkEditor;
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
            // A ride dragged from the build menu onto the tile beside the entrance path (y = 0), then confirmed.
            string ride = CardDatabase.RideDatabase[0].identificationName;
            UnityEngine.Vector3 tile = ParkManager.currentParkManager.GetWorld()[32, 1].Get3DPosition();
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity,
                new DragBuildingNewParkEntityCommandStruct { parkEntityData = CardDatabase.RideDatabase[0], pos = UnityEngine.Camera.main.WorldToScreenPoint(tile) });
            EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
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
