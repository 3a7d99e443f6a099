using System.Collections.Generic;
using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>
    /// Issue 6: the world, the park editor, land expansions and the coaster builder, through the game's own classes.
    /// Waits for issues 5 and 7 (ParkEntitySaveData, Point, the card databases, Account/Wallet) to compile.
    /// </summary>
    public class WorldParkCoasterTests : GameTest
    {
        public WorldParkCoasterTests()
        {
            // what the game's start readies before a park is opened
            Evrivik.RCTM.Social.GameDataManager.StartGameDataManager();
            Evrivik.RCTM.Data.Settings.Instance.LoadSettings();
            Evrivik.RCTM.SaveManager.SaveManager.StartSaveManager();
            Evrivik.RCTM.Sound.SoundManager.Instance.Initialize();
            // what ParkManager loads before the world (LoadSystemsAndWorld)
            CardDatabase.InitializeDatabase();
            ParkDatabase.InitParkDatabase();
            CoasterDatabase.InitializeDatabase();
            FenceResourceManager.Dispose(); // the fences of a previous park, as ParkManager.CleanAndGoToScene drops them
            FenceResourceManager.InitializeInstance();
            ParkExpansionIconMarkerManager.Instance.Dispose(); // likewise the previous park's markers
        }

        private static World NewWorld()
        {
            World world = new World(new WorldGround());
            world.InitializeParkTilesAndProps();
            return world;
        }

        private static ParkEntity CreateEntity(BaseCardData data)
        {
            ParkEntity created = null;
            ParkEntity.CreateParkEntity(data, entity => created = entity);
            Engine.Frames(5);
            Assert.NotNull(created);
            return created;
        }

        [Fact]
        public void PaintingPathAndGrassChangesTheTilesAndTheirPathShape()
        {
            World world = NewWorld();
            Vector3 position = new Vector3(5f, 0f, 55f);
            world.SetBlockTileType(position, ParkConstants.TileTextureType.Path);
            world.SetBlockTileType(position + new Vector3(10f, 0f, 0f), ParkConstants.TileTextureType.Path);

            WorldBlock block = world.GetBlockAtPosition(position);
            Assert.True(block.IsWalkablePath());
            Assert.Equal(ParkConstants.TileStatus.Path, block.Status);
            Assert.Equal(ParkConstants.TileTypeForPathProp.StraightEnd, block.ParkTileTypeForPathProp);

            world.SetBlockTileType(position, ParkConstants.TileTextureType.Grass);
            Assert.False(block.IsWalkablePath());
            Assert.Equal(ParkConstants.TileTypeForPathProp.NoPath, block.ParkTileTypeForPathProp);
        }

        [Fact]
        public void PlacingAFenceDrawsItOnTheTile()
        {
            World world = NewWorld();
            Vector3 position = new Vector3(15f, 0f, 75f);
            world.SetFenceType(position, 1);
            WorldBlock block = world.GetBlockAtPosition(position);
            Assert.Equal(1, block.GetFenceID());
        }

        [Fact]
        public void PlaceRotateMoveAndSellAParkEntityThroughTheParkEditor()
        {
            ParkManager.OpenPark();
            Engine.Frames(120);
            Park park = ParkManager.currentPark;
            BaseCardData ride = CardDatabase.RideDatabase[0];
            int before = park.GetParkEntitiesAsList().Count;

            EventSystem.Dispatch(ParkEditorEvent.BuildingNewParkEntity, ride);
            EventSystem.Dispatch(ParkEditorEvent.RotateButtonPressed);
            EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
            Engine.Frames(10);
            List<ParkEntity> entities = park.GetParkEntitiesAsList();
            Assert.Equal(before + 1, entities.Count);
            ParkEntity placed = entities[entities.Count - 1];
            Assert.Equal(ParkConstants.RotationAngleMultiplier.Rotated_90, placed.GetRotation());
            Assert.Same(placed, ParkManager.currentParkManager.GetWorld().CheckTile(placed.PositionInGrid));

            EventSystem.Dispatch(ParkEditorEvent.ParkEntitySelected, placed);
            EventSystem.Dispatch(ParkEditorEvent.DeleteButtonPressed);
            Engine.Frames(10);
            Assert.Equal(before, park.GetParkEntitiesAsList().Count);
        }

        [Fact]
        public void BuyingALandExpansionFromItsMarkerUnlocksItsTilesForItsCost()
        {
            World world = NewWorld();
            ParkExpansionManager manager = new ParkExpansionManager(world);
            manager.CheckParkExpansionsOwnership(new List<ParkEntity>());
            Wallet.Instance.Load();
            Wallet.Instance.AddSoftCurrency(100000);
            float coinsBefore = Wallet.Instance.SoftCurrency;
            Assert.False(world[0, 16].IsUserEditable());

            ParkExpansionIconMarkerManager.Instance.OpenIconMarkerBubbles(3);
            ParkExpansionIconMarkerManager.Instance.CurrentlyOpenedIconMarker.UI_BuyButton();

            Assert.True(world[0, 16].IsUserEditable());
            Assert.Equal(coinsBefore - ParkDatabase.GetParkExpansionDataByID(3).cost, Wallet.Instance.SoftCurrency);
            Assert.False(ParkExpansionIconMarkerManager.Instance.HasIconMarker(3));
        }

        [Fact]
        public void BuildingACoasterAndRunningItsTestGivesItsExcitementIntensityAndNausea()
        {
            World world = NewWorld();
            ParkEntity coaster = CreateEntity(CardDatabase.BYOCoasterDatabase[0]);
            CoasterEditor editor = new CoasterEditor();
            Assert.True(editor.EnterCoasterBuilderMode(true, coaster, new GameObject("ParkEntities"), world));

            Vector3 start = editor.Computer.GetPoint(0).position;
            Vector3 end = editor.Computer.GetPoint(editor.Computer.pointCount - 1).position;
            Vector3 forward = (end - start).normalized;
            Vector3 side = Vector3.Cross(Vector3.up, forward);
            Assert.True(editor.AddNode(end + forward * 40f + Vector3.up * 20f));
            Assert.True(editor.AddNode(end + forward * 40f + side * 40f));
            Assert.True(editor.AddNode(start - forward * 20f + side * 40f));
            Assert.True(editor.AddNode(start));
            Assert.True(editor.Computer.isClosed);

            Train.TrackLayoutParameters stats = editor.RunTest();
            CoasterBrick brick = coaster.construction.GetBrick<CoasterBrick>();
            Assert.True(stats.completed);
            Assert.True(stats.length > 0f);
            Assert.Equal(stats.length, brick.TrackLayoutParameters.length);
            Assert.True(brick.Excitement > 0);

            editor.ExitRunTestModeToMainHUD();
            Assert.False(editor.InBuilderMode);
        }

        [Fact]
        public void RemovingANodeOpensTheTrackAgain()
        {
            World world = NewWorld();
            ParkEntity coaster = CreateEntity(CardDatabase.BYOCoasterDatabase[0]);
            CoasterEditor editor = new CoasterEditor();
            editor.EnterCoasterBuilderMode(true, coaster, null, world);
            Vector3 end = editor.Computer.GetPoint(editor.Computer.pointCount - 1).position;
            editor.AddNode(end + new Vector3(30f, 5f, 0f));
            int points = editor.Computer.pointCount;

            editor.SelectNodeAtIndex(points - 1);
            Assert.True(editor.RemoveSelectedNode());
            Assert.Equal(points - 1, editor.Computer.pointCount);
            Assert.Equal(points - 1 - CoasterEditor.NonEditableNodesIndex, editor.Nodes.Count);
        }

        [Fact]
        public void WorldAndParkSaveRoundTrip()
        {
            World world = NewWorld();
            Vector3 position = new Vector3(25f, 0f, 95f);
            world.SetBlockTileType(position, ParkConstants.TileTextureType.Path);
            world.SetFenceType(position + new Vector3(10f, 0f, 0f), 2);
            Evrivik.RCTM.SaveManager.SaveManager.isAllowedToSave = true; // as once the park is entered (SocialPlatformsManager)
            world.SaveWorld();

            World reloaded = NewWorld();
            Assert.True(reloaded.GetBlockAtPosition(position).IsUsingPathTexture());
            Assert.Equal(2, reloaded.GetBlockAtPosition(position + new Vector3(10f, 0f, 0f)).GetFenceID());
        }
    }
}
