using System.Collections.Generic;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>
    /// The peep AI and the park simulation, through the park the game itself opens (its start) and its
    /// park editor. The starting park's path is the entrance row (y = 0); entities are built beside it. The same
    /// from the player's side: the camera panned to the entrance, the cards tapped in the build menu and dragged into place.
    /// </summary>
    public class PeepAITests : GameTest
    {
        private static Park OpenPark()
        {
            StartToPark();
            return ParkManager.currentPark;
        }

        // Builds a card's entity through the park editor, dragged from the build menu onto the tile beside the entrance path
        // (the path runs along y = 0).
        private static ParkEntity Build(BaseCardData card, int x)
        {
            List<ParkEntity> before = ParkManager.currentPark.GetParkEntitiesAsList();
            int count = before.Count;
            // Row 1 is the row beside the entrance path at y = 0.
            UnityEngine.Vector3 tile = ParkManager.currentParkManager.GetWorld()[x, 1].Get3DPosition();
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity,
                new DragBuildingNewParkEntityCommandStruct { parkEntityData = card, pos = UnityEngine.Camera.main.WorldToScreenPoint(tile) });
            EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
            // Ten frames let the placement finish before the entities are counted.
            Engine.Frames(10);
            List<ParkEntity> after = ParkManager.currentPark.GetParkEntitiesAsList();
            // Exactly one new entity, so the one missing from the earlier list is the built one.
            Assert.Equal(count + 1, after.Count);
            ParkEntity built = after.Find(e => !before.Contains(e));
            Assert.True(built.ConnectedToEntrance);
            return built;
        }

        private static UnityEngine.Vector3 OnScreen(int x, int y)
        {
            UnityEngine.Vector3 screen = UnityEngine.Camera.main.WorldToScreenPoint(ParkManager.currentParkManager.GetWorld()[x, y].Get3DPosition());
            // The tile must be on the 1280 x 720 screen, or a drag to it would miss it.
            Assert.InRange(screen.x, 0f, 1280f);
            Assert.InRange(screen.y, 0f, 720f);
            return screen;
        }

        // A card tapped in the build menu (under its filter) stands where the camera looks; the player drags it from there
        // onto the tile (x, y) and confirms it in the editor's view.
        private static ParkEntity BuildFromMenu(string filter, string card, int x, int y)
        {
            Assert.True(Engine.Send("MainHUDView", "UI_BuildButton", null));
            Engine.Frames(30);
            if (filter != null) { Assert.True(Engine.Send(filter, "UI_ButtonTapped", null)); Engine.Frames(30); }
            Assert.True(Engine.Send("peDataListElementPrefab_" + card, "UI_OnClick", null));
            Engine.Frames(5);
            // The tapped card's entity stands where the camera looks; its grid position is where
            // the drag starts.
            ParkEntity built = Engine.Find(card).GetComponent<ParkEntityComponent>().ParkEntity;
            UnityEngine.Vector3 from = OnScreen(built.PositionInGrid.x, built.PositionInGrid.y), to = OnScreen(x, y);
            Engine.Drag(from.x, from.y, to.x, to.y);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Frames(10);
            Assert.Equal((x, y), (built.PositionInGrid.x, built.PositionInGrid.y));
            Assert.Contains(built, ParkManager.currentPark.GetParkEntitiesAsList());
            return built;
        }

        private static void WaitForCashFlow(ParkEntity ride)
        {
            for (int i = 0; i < 30 * 60 && ride.construction.GetBrick<BasicBrick>().CashFlowPresimulation == 0; i++) Engine.Frame();
        }

        /// <summary>A player's small park: a path painted up from the entrance path, a ride, a restaurant and a toilet
        /// beside it from the build menu. Peeps come in and pay (the entrance and the ride hold their coins), the HUD shows
        /// the simulation's values, the simulation is saved, and a peep's thought bubble opens the peep view.</summary>
        [Fact]
        public void ASmallParkFromTheBuildMenuTakesPeepsWhoPayAndThink()
        {
            Park park = OpenPark();
            PanToEntrance();
            Assert.True(Engine.Send("MainHUDView", "UI_TerraformButton", null));
            // Paints (31, 2) as path, up from the entrance row; the toilet at (30, 2) reaches the
            // park through it.
            Engine.Drag(OnScreen(31, 1).x, OnScreen(31, 1).y, OnScreen(31, 2).x, OnScreen(31, 2).y);
            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_CancelButton", null));
            Assert.True(ParkManager.currentParkManager.GetWorld()[31, 2].IsWalkablePath());
            float coins = Wallet.Instance.SoftCurrency;
            ParkEntity ride = BuildFromMenu(null, "FlatRide_MerryGoRound", 32, 1);
            ParkEntity resto = BuildFromMenu("peMainFilterButtons2", "Resto_BurgerStand", 30, 1);
            ParkEntity toilet = BuildFromMenu("peMainFilterButtons3", "Utilities_Toilet", 30, 2);
            Assert.True(ride.ConnectedToEntrance && resto.ConnectedToEntrance && toilet.ConnectedToEntrance);
            // Each placement's cost is taken from the wallet.
            Assert.Equal(coins - ride.GetPlacingCost() - resto.GetPlacingCost() - toilet.GetPlacingCost(), Wallet.Instance.SoftCurrency);

            WaitForCashFlow(ride);
            Engine.Seconds(5f);
            SimulationManager simulation = SimulationManager.Instance;
            Assert.True(park.PeepSpawner.GetAmountOfPeeps() > 0);
            Assert.True(park.GetParkEntrance().Cash > 0f);
            Assert.True(ride.construction.GetBrick<CollectableBrick>().Cash > 0f);
            Evrivik.RCTM.L10N.Localization text = Evrivik.RCTM.L10N.Localization.Instance;
            Assert.Equal(text.StringFormatParkValue(simulation.ParkValue, false), Engine.Find("parkValueText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(text.StringFormatPercentage(simulation.GetPeepsSatisfaction(true)), Engine.Find("peepSatisfactionText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.NotEqual("0", Engine.Find("peepsAmountText").GetComponent<UnityEngine.UI.Text>().text);
            // The simulation is saved under the data folder as SaveFolder/Simulation.gd.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(DataFolder, "SaveFolder", "Simulation.gd")));

            // A peep's thought bubble, tapped, opens the peep view with its needs; its info button shows the peep's profile;
            // the bubble's text, tapped, closes both.
            PeepThoughtBubbleComponent bubble = null;
            // Waits at most 1800 frames for a peep to show a thought bubble.
            for (int i = 0; i < 30 * 60 && bubble == null; i++) { Engine.Frame(); bubble = UnityEngine.Object.FindObjectOfType<PeepThoughtBubbleComponent>(); }
            Assert.NotNull(bubble);
            Assert.True(Engine.Send(bubble.name, "OnIconTapped", null));
            Assert.NotNull(Engine.Find("PeepView"));
            Assert.DoesNotContain("peep_bubble", Engine.Find("messageTxt").GetComponent<UnityEngine.UI.Text>().text);
            Assert.NotEqual("", Engine.Find("funValueText").GetComponent<UnityEngine.UI.Text>().text);
            // The peep's age shows only once its info button is pressed.
            Assert.Null(Engine.Find("ageValueText"));
            Assert.True(Engine.Send("PeepView", "UI_InfoButtonPressed", null));
            Assert.NotEqual("", Engine.Find("ageValueText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(Engine.Send(bubble.name, "OnTextTapped", null));
            Engine.Frames(2);
            Assert.Null(Engine.Find("PeepView"));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>A ride whose storage stays full breaks after its durability; a maintenance booth in range adds its bonus
        /// to it, so the ride breaks that much later; repaired, it runs again.</summary>
        [Fact]
        public void AMaintenanceBoothInRangeDelaysARideBreakingDown()
        {
            OpenPark();
            PanToEntrance();
            ParkEntity ride = BuildFromMenu(null, "FlatRide_MerryGoRound", 32, 1);
            BreakableBrick breakable = ride.construction.GetBrick<BreakableBrick>();
            int durability, delayed, size;
            Assert.True(breakable.GetDurabilityWithBonus(out durability));
            while (Account.Instance.PlayerLevel < 2) Account.Instance.AddXP(10); // the maintenance booths' level
           
            BuildFromMenu("peMainFilterButtons3", "Utilities_Maintenance", 30, 1);
            Assert.True(breakable.GetDurabilityWithBonus(out delayed));
            Assert.True(delayed > durability);
            WaitForCashFlow(ride);

            // The day goes by: the storage fills, then stays full past the ride's own durability, then past the bonus too.
            Assert.True(ride.Storage(ride.Level, out size));
            // Hours to fill the storage plus six minutes' margin: a storage of 100 at 20 an hour
            // takes 5.1 hours.
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddHours(size / ride.construction.GetBrick<BasicBrick>().CashFlowPresimulation + 0.1));
            Engine.Seconds(4f);
            Assert.Equal((float)size, ride.construction.GetBrick<CollectableBrick>().Cash);
            // One minute past the ride's own durability; only the booth's bonus keeps it running.
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddMinutes(durability + 1));
            Engine.Seconds(4f);
            Assert.False(breakable.IsBroken);
            // Adds the bonus, so the storage has stayed full one minute past the delayed
            // durability: with 60 and 90, first 61 minutes, then 91.
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddMinutes(delayed - durability));
            Engine.Seconds(4f);
            Assert.True(breakable.IsBroken);

            breakable.Repair();
            Assert.False(breakable.IsBroken);
            Assert.Empty(Engine.Exceptions);
        }

        // The labels the park's icon markers show.
        private static List<string> Labels()
        {
            // Only active labels count; hidden markers keep their label objects.
            return new List<UnityEngine.UI.Text>(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
                .FindAll(t => t.name == "labelText" && t.gameObject.activeInHierarchy).ConvertAll(t => t.text);
        }

        /// <summary>A flower bed beside a ride raises its decoration value; from level 8 the HUD's heatmaps button opens the
        /// heatmaps, which tint the park's entities and label them with the simulation's values; closing them gives the
        /// HUD back.</summary>
        [Fact]
        public void ADecorationRaisesARidesDecorationValueThatTheHeatmapsShow()
        {
            OpenPark();
            PanToEntrance();
            ParkEntity ride = BuildFromMenu(null, "FlatRide_MerryGoRound", 32, 1);
            DecoratedBrick decorated = ride.construction.GetBrick<DecoratedBrick>();
            Assert.Equal(0, decorated.DecoValue);
            BuildFromMenu("peMainFilterButtons4", "Prop_FlowerBed01", 31, 1);
            Assert.True(decorated.DecoValue > 0);
            WaitForCashFlow(ride);

            while (Account.Instance.PlayerLevel < 8) Account.Instance.AddXP(10);
            Assert.True(Engine.Send("MainHUDView", "UI_FinanceButton", null));
            Engine.Seconds(2f);
            Assert.NotNull(Engine.Find("PARK_ENTRANCE_INFO_VIEW_ID"));
            Assert.Null(Engine.Find("HEATMAPS_VIEW_ID"));
            Assert.True(Engine.Send("PARK_ENTRANCE_INFO_VIEW_ID", "UI_ParkDecorationHeatmapSelected", "true"));
            Engine.Seconds(2f);
            Evrivik.RCTM.L10N.Localization text = Evrivik.RCTM.L10N.Localization.Instance;
            // Exactly one label in the decoration heatmap: the ride's decoration value.
            Assert.Equal(new List<string> { text.StringFormatIntPercentage(decorated.DecoValue) }, Labels());
            Assert.True(Engine.Send("PARK_ENTRANCE_INFO_VIEW_ID", "UI_RevenueHeatmapSelected", "true"));
            Engine.Seconds(2f);
            Assert.Contains(text.StringFormatGameCurrencyWithSign(ride.construction.GetBrick<BasicBrick>().GetCashFlowWithModifiers()), Labels());

            Assert.True(Engine.Send("PARK_ENTRANCE_INFO_VIEW_ID", "UI_CloseButton", null));
            Engine.Frames(5);
            Assert.Null(Engine.Find("PARK_ENTRANCE_INFO_VIEW_ID"));
            Assert.NotNull(Engine.Find("HEATMAPS_VIEW_ID"));
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void APeepLowOnFunChoosesTheRideUsesItAndLeaves()
        {
            Park park = OpenPark();
            ParkEntity ride = Build(CardDatabase.RideDatabase[0], 32);
            // A peep as the pre-simulation makes one: over its own copy of the park's entities, from the entrance.
            UnityEngine.Vector3 entrance = ParkManager.currentParkManager.GetWorld().EntranceBlock.Get3DPosition();
            Actor peep = park.PeepSpawner.GenerateVirtualPeep(park.CopyParkEntities(), entrance);
            // A fun of 30 is the start the later Fun > 30 check compares against.
            peep.PeepNeeds.SetNeedsToValues(30f, 100f, 100f);

            // At most 20 updates until the ride is visited, then one more so the visit is recorded
            // on the ride's brick.
            for (int i = 0; i < 20 && !peep.visitedEntitiesId.Contains(ride.parkEntityData.identificationName); i++) peep.Update();
            peep.Update();

            Assert.Same(ride.gameObject, peep.DestinationEntity.gameObject);
            Assert.Equal(1, peep.DestinationEntity.construction.GetBrick<BasicBrick>().NumRequestsPresimulation);
            Assert.True(peep.PeepNeeds.Fun > 30f);
            Assert.Contains(ride.parkEntityData.identificationName, peep.visitedEntitiesId);

            // Its stay over, it walks back out through the entrance and is done.
            peep.TimeAliveLeft = 0f;
            for (int i = 0; i < 20 && !peep.Finalized; i++) peep.Update();
            Assert.True(peep.Exit);
            Assert.True(peep.Finalized);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ThePreSimulationGivesASmallParkItsValueCapacityAndTheRideItsCashFlow()
        {
            OpenPark();
            SimulationManager simulation = SimulationManager.Instance;
            ParkEntity ride = Build(CardDatabase.RideDatabase[0], 32);
            for (int i = 0; i < 30 * 60 && ride.construction.GetBrick<BasicBrick>().CashFlowPresimulation == 0; i++) Engine.Frame();

            int capacity;
            Assert.True(ride.MaxCapacity(ride.Level, out capacity));
            Assert.Equal(ride.GetPlacingCost(), simulation.ParkValue); // the one entity placed; no expansions, no upgrades
            Assert.Equal(capacity, simulation.ParkCapacity);
            Assert.True(simulation.ParkEntranceDefaultPrice >= 1f);
            Assert.True(ride.construction.GetBrick<BasicBrick>().CashFlowPresimulation > 0f);
            Assert.True(simulation.PeepGeneration > 0f);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void GarbageFallsOnAPathAndAJanitorBoothInRangeCleansIt()
        {
            OpenPark();
            Account.Instance.AddXP(1000000); // past the janitor booths' unlock level: the janitor system starts
            World world = ParkManager.currentParkManager.GetWorld();
            // The camera starts over the map's centre: the player pans it down to the entrance, then paints a path up from
            // the entrance row with the terraform tool (every path of the starting park is an entrance tile, kept clean).
            UnityEngine.Camera camera = UnityEngine.Camera.main;
            System.Func<int, UnityEngine.Vector3> screen = y => camera.WorldToScreenPoint(world[31, y].Get3DPosition());
            // Pans the camera down until rows 1 and 3 are in front of it (z > 0) and on screen, at
            // most 20 drags.
            for (int i = 0; i < 20 && !(screen(1).z > 0 && screen(1).y > 0 && screen(3).y < 720); i++) { Engine.Drag(640, 10, 640, 710); Engine.Frames(15); }
            Assert.True(Engine.Send("MainHUDView", "UI_TerraformButton", null));
            Engine.Drag(screen(1).x, screen(1).y, screen(3).x, screen(3).y);
            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_CancelButton", null));
            List<WorldBlock> painted = world.GetPathFindingBlocksAsList().FindAll(b => !b.IsParkEntranceTile());
            // The three tiles painted at x = 31, rows 1 to 3; entrance tiles are left out because
            // they are kept clean.
            Assert.Equal(3, painted.Count);

            // The game's clock sped up (a frame is seconds of play): within minutes garbage lies on the new path.
            TimeManager.Instance.SetTimeFactor(24 * 60 * 60);
            for (int i = 0; i < 200 && painted.TrueForAll(b => b.IsClean()); i++) Engine.Frame();
            Assert.False(painted.TrueForAll(b => b.IsClean()));

            // The terraform tool opened and closed saves the world with its garbage: the next start loads the park, each
            // tile keeps its garbage level and the janitor system's garbage pool shows one mesh on each dirty tile.
            System.Func<int, int> garbage = y => ParkManager.currentParkManager.GetWorld()[31, y].GetGarbageLevel();
            int[] saved = { garbage(1), garbage(2), garbage(3) };
            Assert.True(Engine.Send("MainHUDView", "UI_TerraformButton", null));
            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_CancelButton", null));
            NewProcess();
            OpenPark();
            Assert.Equal(saved, new[] { garbage(1), garbage(2), garbage(3) });
            UnityEngine.Transform pool = Engine.Find("GarbagePool(Clone)").transform;
            int shown = 0;
            // Counts only active clones; the pool's inactive meshes show nothing.
            for (int i = 0; i < pool.childCount; i++) if (pool.GetChild(i).gameObject.activeSelf && pool.GetChild(i).name.EndsWith("(Clone)")) shown++;
            Assert.Equal(System.Array.FindAll(saved, level => level > 0).Length, shown);
            painted = ParkManager.currentParkManager.GetWorld().GetPathFindingBlocksAsList().FindAll(b => !b.IsParkEntranceTile());
            // Set again in the restarted process, so garbage keeps falling at the same pace.
            TimeManager.Instance.SetTimeFactor(24 * 60 * 60);

            // A janitor booth beside it: its janitor cleans the path faster than garbage falls on it.
            Build(CardDatabase.JanitorBoothDatabase[0], 30);
            // Every painted tile lies in the booth's range.
            Assert.True(painted.TrueForAll(b => b.IsJanitored()));
            for (int i = 0; i < 600 && !painted.TrueForAll(b => b.IsClean()); i++) Engine.Frame();
            Assert.True(painted.TrueForAll(b => b.IsClean()));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
