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
    /// Issue 7: the peep AI and the park simulation, through the park the game itself opens (its start, issue 9) and its
    /// park editor. The starting park's path is the entrance row (y = 0); entities are built beside it.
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
            UnityEngine.Vector3 tile = ParkManager.currentParkManager.GetWorld()[x, 1].Get3DPosition();
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity,
                new DragBuildingNewParkEntityCommandStruct { parkEntityData = card, pos = UnityEngine.Camera.main.WorldToScreenPoint(tile) });
            EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
            Engine.Frames(10);
            List<ParkEntity> after = ParkManager.currentPark.GetParkEntitiesAsList();
            Assert.Equal(count + 1, after.Count);
            ParkEntity built = after.Find(e => !before.Contains(e));
            Assert.True(built.ConnectedToEntrance);
            return built;
        }

        [Fact]
        public void PeepsComeInThroughTheEntranceOnceARideIsBuilt()
        {
            Park park = OpenPark();
            Build(CardDatabase.RideDatabase[0], 32);
            for (int i = 0; i < 30 * 20 && park.PeepSpawner.GetAmountOfPeeps() == 0; i++) Engine.Frame();

            Assert.True(park.PeepSpawner.GetAmountOfPeeps() > 0);
            Assert.NotNull(park.PeepSpawner.PeepContainer.GetComponentInChildren<PeepComponent>());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void APeepLowOnFunChoosesTheRideWalksToItAndUsesIt()
        {
            Park park = OpenPark();
            ParkEntity ride = Build(CardDatabase.RideDatabase[0], 32);
            // A peep as the pre-simulation makes one: over its own copy of the park's entities, from the entrance.
            UnityEngine.Vector3 entrance = ParkManager.currentParkManager.GetWorld().EntranceBlock.Get3DPosition();
            Actor peep = park.PeepSpawner.GenerateVirtualPeep(park.CopyParkEntities(), entrance);
            peep.PeepNeeds.SetNeedsToValues(30f, 100f, 100f);

            for (int i = 0; i < 20 && !peep.visitedEntitiesId.Contains(ride.parkEntityData.identificationName); i++) peep.Update();
            peep.Update();

            Assert.Same(ride.gameObject, peep.DestinationEntity.gameObject);
            Assert.Equal(1, peep.DestinationEntity.construction.GetBrick<BasicBrick>().NumRequestsPresimulation);
            Assert.True(peep.PeepNeeds.Fun > 30f);
            Assert.Contains(ride.parkEntityData.identificationName, peep.visitedEntitiesId);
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
        public void ARideWhoseStorageStaysFullBreaksAndIsRepaired()
        {
            OpenPark();
            ParkEntity ride = Build(CardDatabase.RideDatabase[0], 32);
            CollectableBrick storage = ride.construction.GetBrick<CollectableBrick>();
            BreakableBrick breakable = ride.construction.GetBrick<BreakableBrick>();
            for (int i = 0; i < 30 * 60 && ride.construction.GetBrick<BasicBrick>().CashFlowPresimulation == 0; i++) Engine.Frame();
            int size, durability;
            Assert.True(ride.Storage(ride.Level, out size));
            Assert.True(breakable.GetDurabilityWithBonus(out durability));

            // The day goes by: the storage fills, then stays full for the ride's durability (minutes).
            float hoursToFill = size / ride.construction.GetBrick<BasicBrick>().CashFlowPresimulation;
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddHours(hoursToFill + 0.1));
            Engine.Seconds(4f);
            Assert.Equal((float)size, storage.Cash);
            Assert.False(breakable.IsBroken);
            TimeManager.Instance.ForceDateTime(TimeManager.Instance.GetDateTime().Value.AddMinutes(durability + 1));
            Engine.Seconds(4f);
            Assert.True(breakable.IsBroken);

            breakable.Repair();
            Assert.False(breakable.IsBroken);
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
            for (int i = 0; i < 20 && !(screen(1).z > 0 && screen(1).y > 0 && screen(3).y < 720); i++) { Engine.Drag(640, 10, 640, 710); Engine.Frames(15); }
            Assert.True(Engine.Send("MainHUDView", "UI_TerraformButton", null));
            Engine.Drag(screen(1).x, screen(1).y, screen(3).x, screen(3).y);
            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_CancelButton", null));
            List<WorldBlock> painted = world.GetPathFindingBlocksAsList().FindAll(b => !b.IsParkEntranceTile());
            Assert.Equal(3, painted.Count);

            // The game's clock sped up (a frame is seconds of play): within minutes garbage lies on the new path.
            TimeManager.Instance.SetTimeFactor(24 * 60 * 60);
            for (int i = 0; i < 200 && painted.TrueForAll(b => b.IsClean()); i++) Engine.Frame();
            Assert.False(painted.TrueForAll(b => b.IsClean()));

            // A janitor booth beside it: its janitor cleans the path faster than garbage falls on it.
            Build(CardDatabase.JanitorBoothDatabase[0], 30);
            Assert.True(painted.TrueForAll(b => b.IsJanitored()));
            for (int i = 0; i < 600 && !painted.TrueForAll(b => b.IsClean()); i++) Engine.Frame();
            Assert.True(painted.TrueForAll(b => b.IsClean()));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
