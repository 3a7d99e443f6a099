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
        [Fact]
        public void TheStartRunsFromTheSplashToTheParkWithTheMainHUD()
        {
            StartToPark();
            Assert.Equal("Park", SceneManager.GetActiveScene().name);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.MainHUDView));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AFirstStartSavesTheParkAndASecondStartLoadsItBack()
        {
            StartToPark();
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
            NewProcess();
            StartToPark();

            Assert.Contains(ParkManager.currentPark.GetParkEntitiesAsList(), e => e.parkEntityData.identificationName == ride);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
