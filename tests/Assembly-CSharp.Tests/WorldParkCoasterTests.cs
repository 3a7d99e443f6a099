using System.Collections.Generic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>
    /// The world, the park editor and land expansions, through the game's own classes (the coaster builder: CoasterTests).
    /// </summary>
    public class WorldParkCoasterTests : GameTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this setup runs before every test, not once
        /// per class.
        /// </summary>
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
            BaseCoasterData.ComputeAllCoasterStats(CoasterTypeEnum.None);
            // Fences and markers are static and outlive a test. They are dropped first so a
            // previous test's park doesn't leak into this one.
            FenceResourceManager.Dispose(); // the fences of a previous park, as ParkManager.CleanAndGoToScene drops them
            FenceResourceManager.InitializeInstance();
            ParkExpansionIconMarkerManager.Instance.Dispose(); // likewise the previous park's markers
            ParkEntitiesIconMarkerManager.Instance.Dispose();
        }

        private static World NewWorld()
        {
            // A new world on a new ground. The round-trip test relies on a fresh world picking up
            // what SaveWorld wrote.
            World world = new World(new WorldGround());
            world.InitializeParkTilesAndProps();
            return world;
        }

        [Fact]
        public void PaintingPathAndGrassChangesTheTilesAndTheirPathShape()
        {
            World world = NewWorld();
            Vector3 position = new Vector3(5f, 0f, 55f);
            world.SetBlockTileType(position, ParkConstants.TileTextureType.Path);
            // 10 units is one tile along x, so (5, 55) has exactly one path neighbour, which makes
            // it a StraightEnd.
            world.SetBlockTileType(position + new Vector3(10f, 0f, 0f), ParkConstants.TileTextureType.Path);

            WorldBlock block = world.GetBlockAtPosition(position);
            Assert.True(block.IsWalkablePath());
            Assert.Equal(ParkConstants.TileStatus.Path, block.Status);
            Assert.Equal(ParkConstants.TileTypeForPathProp.StraightEnd, block.ParkTileTypeForPathProp);

            // The same block object is checked again, so painting updates it in place.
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
        public void ALandExpansionBoughtFromItsMarkerInTheStartedParkIsSaved()
        {
            StartToPark();
            World world = ParkManager.currentParkManager.GetWorld();
            while (Account.Instance.PlayerLevel < 2) Account.Instance.AddXP(10); // the first expansion's level
            // Tile (0, 0) lies in the first expansion and stays uneditable until that expansion is
            // bought.
            Assert.False(world[0, 0].IsUserEditable());

            Assert.True(Engine.Send("ParkExpansionIconMarker_1", "UI_ExlamationMarkButton", null));
            Assert.True(Engine.Find("buyLandBubble").activeInHierarchy);
            // Send returns true once the message is delivered. The refusal shows only in the tile
            // staying locked.
            Assert.True(Engine.Send("ParkExpansionIconMarker_1", "UI_BuyButton", null)); // too few coins: refused
            Assert.False(world[0, 0].IsUserEditable());
            Wallet.Instance.AddSoftCurrency(5000);
            // The balance is read after the 5000 are added, so the check below proves a price of
            // exactly 5000.
            float coins = Wallet.Instance.SoftCurrency;
            Assert.True(Engine.Send("ParkExpansionIconMarker_1", "UI_BuyButton", null));
            Engine.Frames(5);

            Assert.Equal(coins - 5000, Wallet.Instance.SoftCurrency);
            Assert.True(world[0, 0].IsUserEditable());
            Assert.Null(Engine.Find("ParkExpansionIconMarker_1"));
            // This is read back from the save, not from memory, so the purchase must be written
            // out.
            Assert.False(ParkExpansionManagerSaveData.LoadSaveData().GetParkExpansionSaveDataByID(1).isLocked);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The build menu's card (ParkEntityDataButton) puts the ride at the screen's centre, on the park's north
        /// edge; dragged south into the park (a tile a drag), rotated and placed through the editor's view.</summary>
        private static ParkEntity PlaceRide()
        {
            EventSystem.Dispatch(ParkEditorEvent.BuildingNewParkEntity, CardDatabase.RideDatabase[0]);
            Engine.Frames(5);
            // The drags use screen coordinates: 640, 360 is the centre of a 1280 by 720 screen.
            Engine.Drag(640, 360, 640, 0);
            Engine.Drag(1092, 360, 1092, 0);
            Assert.True(Engine.Click("rotateButton"));
            Assert.True(Engine.Click("confirmButton"));
            Engine.Frames(10);
            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
            // This assumes that a newly placed entity is appended last in the list.
            return entities[entities.Count - 1];
        }

        [Fact]
        public void PlaceMoveRotateAndSellAParkEntityInTheStartedPark()
        {
            Engine.Start();
            FramesToPark();
            Park park = ParkManager.currentPark;
            World world = ParkManager.currentParkManager.GetWorld();
            int before = park.GetParkEntitiesAsList().Count;
            float coins = Wallet.Instance.SoftCurrency;

            ParkEntity placed = PlaceRide();
            Assert.Equal(before + 1, park.GetParkEntitiesAsList().Count);
            // One click on rotate gives Rotated_90.
            Assert.Equal(ParkConstants.RotationAngleMultiplier.Rotated_90, placed.GetRotation());
            Assert.Equal(30, placed.PositionInGrid.y);
            Assert.Same(placed, world.CheckTile(placed.PositionInGrid));
            // The diagonal neighbour points to the same entity, so the ride covers at least 2 by 2
            // tiles.
            Assert.Same(placed, world.CheckTile(placed.PositionInGrid + new Point(1, 1)));
            Assert.Equal(coins - placed.GetPlacingCost(), Wallet.Instance.SoftCurrency);

            // held (at its northern edge, on screen), it is edited again; sold through the dialog, for half its cost
            Vector3 screen = Camera.main.WorldToScreenPoint(placed.gameObject.transform.position + new Vector3(0f, 0f, 8f));
            Engine.Hold(screen.x, screen.y);
            Assert.True(Engine.Click("deleteButton"));
            Engine.Frames(2);
            // The sale takes effect only once the dialog is accepted.
            UnityEngine.Object.FindObjectOfType<GameDialogView>().AcceptDialog();
            Engine.Frames(10);
            Assert.Equal(before, park.GetParkEntitiesAsList().Count);
            Assert.Null(world.CheckTile(placed.PositionInGrid));
            Assert.Equal(coins - placed.GetPlacingCost() + placed.GetRefundAmount(), Wallet.Instance.SoftCurrency);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The build menu's filter and sub-filter buttons show that category's cards; the card tapped there is built.</summary>
        [Fact]
        public void ACardPickedThroughTheBuildMenuFiltersIsBuilt()
        {
            StartToPark();
            // The drag below uses fixed screen coordinates that only hit free ground with the
            // camera at the entrance.
            PanToEntrance();
            Assert.True(Engine.Send("MainHUDView", "UI_BuildButton", null));
            // The menu needs frames to open before its buttons can be found.
            Engine.Frames(30);
            Assert.True(Engine.Send("peMainFilterButtons2", "UI_ButtonTapped", null)); // Shop
            Engine.Frames(30);
            Assert.NotNull(Engine.Find("peDataListElementPrefab_Resto_BurgerStand")); // its first sub-filter, Food
            Assert.True(Engine.Send("categoryButtonPrefab_Gift", "SelectCategoryUI", null));
            Engine.Frames(30);
            // The burger stand is gone, so the Gift sub-filter replaced the list and did not add
            // to it.
            Assert.Null(Engine.Find("peDataListElementPrefab_Resto_BurgerStand"));

            Assert.True(Engine.Send("peDataListElementPrefab_Shop_BalloonStand", "UI_OnClick", null));
            Engine.Frames(5);
            Engine.Drag(939, 571, 863, 676);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Frames(10);
            List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
            Assert.Equal("Shop_BalloonStand", entities[entities.Count - 1].parkEntityData.identificationName);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>Each build menu filter lists its own cards and tabs: the Deco filter after the Utilities one shows none of
        /// the utility cards nor the Ride filter's third tab, which the view moves out of its lists.</summary>
        [Fact]
        public void EachBuildMenuFilterListsItsOwnCardsAndTabs()
        {
            StartToPark();
            Assert.True(Engine.Click("buildMenuButton"));
            Engine.Frames(30);
            Assert.True(Engine.Click("peMainFilterButtons3")); // Utilities: eight cards
            Engine.Frames(30);
            Assert.NotNull(Engine.Find("peDataListElementPrefab_Utilities_JanitorDepot"));
            Assert.True(Engine.Click("peMainFilterButtons4")); // Deco: Plant (two cards) and Statue
            Engine.Frames(30);
            Assert.NotNull(Engine.Find("peDataListElementPrefab_Prop_FlowerBed01"));
            Assert.Null(Engine.Find("peDataListElementPrefab_Utilities_JanitorDepot"));
            Assert.NotNull(Engine.Find("categoryButtonPrefab_Statue"));
            // Thrill is a tab of the Ride filter, not of Deco.
            Assert.Null(Engine.Find("categoryButtonPrefab_Thrill"));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>A ride put where one stands keeps the editor's confirm button on its warning: the tap shows its
        /// message and places nothing.</summary>
        [Fact]
        public void ARideOnAnOccupiedTileIsRefused()
        {
            StartToPark();
            PlaceRide();
            int count = ParkManager.currentPark.GetParkEntitiesAsList().Count;
            float coins = Wallet.Instance.SoftCurrency;

            EventSystem.Dispatch(ParkEditorEvent.BuildingNewParkEntity, CardDatabase.RideDatabase[0]);
            Engine.Frames(5);
            // These are the same drags as PlaceRide without the rotation, so the ride lands on the
            // first one's tiles.
            Engine.Drag(640, 360, 640, 0);
            Engine.Drag(1092, 360, 1092, 0);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Frames(5);

            Assert.Equal("It can't be placed here.", Engine.Find("GameWarningMessageView/warningText").GetComponent<Text>().text);
            // The editor stays open, so the player can move the ride and confirm again.
            Assert.True(Engine.Find("ParkEditorView").activeInHierarchy);
            Assert.Equal(count, ParkManager.currentPark.GetParkEntitiesAsList().Count);
            Assert.Equal(coins, Wallet.Instance.SoftCurrency);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>A locked card (the Ferris wheel, level 2) tapped in the build menu at level 1 builds nothing.</summary>
        [Fact]
        public void ALockedCardIsNotBuiltFromTheBuildMenu()
        {
            StartToPark();
            Assert.True(Engine.Click("buildMenuButton"));
            Engine.Frames(30);
            Assert.True(Engine.Click("categoryButtonPrefab_Family"));
            Engine.Frames(30);
            Assert.True(Engine.Click("peDataListElementPrefab_FlatRide_FerrisWheel"));
            Engine.Frames(5);
            Assert.Null(Engine.Find("ParkEditorView"));
            Assert.Null(Engine.Find("FlatRide_FerrisWheel"));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>A card whose cost the wallet can't pay is not built: the shop opens on the coins, nothing is charged.</summary>
        [Fact]
        public void ACardTheWalletCantPayIsNotBuiltFromTheBuildMenu()
        {
            StartToPark();
            // This leaves exactly 100 coins, under the card's 300.
            Wallet.Instance.ConsumeSoftCurrency(Wallet.Instance.SoftCurrency - 100);
            Assert.True(Engine.Click("buildMenuButton"));
            Engine.Frames(30);
            Assert.True(Engine.Click("peDataListElementPrefab_FlatRide_MerryGoRound")); // 300 coins
            Engine.Frames(5);
            Assert.Null(Engine.Find("ParkEditorView"));
            Assert.NotNull(Engine.Find("ShopView"));
            Assert.Equal(100, Wallet.Instance.SoftCurrency);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>Coins gone once the card was tapped: the editor's confirm places nothing, charges nothing and opens the shop.</summary>
        [Fact]
        public void TheConfirmOfARideTheWalletCantPayPlacesNothing()
        {
            StartToPark();
            PanToEntrance();
            int count = ParkManager.currentPark.GetParkEntitiesAsList().Count;
            Assert.True(Engine.Click("buildMenuButton"));
            Engine.Frames(30);
            Assert.True(Engine.Click("peDataListElementPrefab_FlatRide_MerryGoRound"));
            Engine.Frames(5);
            Engine.Drag(939, 571, 863, 676);
            // The coins are drained after the card was accepted but before confirm. Draining them
            // earlier would stop the card at the menu instead.
            Wallet.Instance.ConsumeSoftCurrency(Wallet.Instance.SoftCurrency - 100);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Frames(10);
            Assert.Equal(count, ParkManager.currentPark.GetParkEntitiesAsList().Count);
            Assert.Null(Engine.Find("FlatRide_MerryGoRound"));
            Assert.NotNull(Engine.Find("ShopView"));
            Assert.Equal(100, Wallet.Instance.SoftCurrency);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The terraform tool's fences draw from level 7 only; the type picked in its fence menu is drawn on the
        /// tiles dragged over, and closing the tool saves them.</summary>
        [Fact]
        public void FencesFromTheFenceMenuAreDrawnFromLevelSeven()
        {
            NewProcess(); // the fences this class's constructor loaded went with its engine
            StartToPark();
            World world = ParkManager.currentParkManager.GetWorld();
            Camera camera = Camera.main;
            System.Func<int, Vector3> screen = y => camera.WorldToScreenPoint(world[34, y].Get3DPosition());
            // The camera is panned up to 20 times until tiles (34, 1) and (34, 3) are in front of
            // it (z > 0) and within the 720-pixel screen height.
            for (int i = 0; i < 20 && !(screen(1).z > 0 && screen(1).y > 0 && screen(3).y < 720); i++) { Engine.Drag(640, 10, 640, 710); Engine.Frames(15); }
            Assert.True(Engine.Send("MainHUDView", "UI_TerraformButton", null));
            Assert.True(Engine.Click("fenceToggle"));
            // Dragging from tile 1 to tile 3 passes over tile 2, which is checked.
            Engine.Drag(screen(1).x, screen(1).y, screen(3).x, screen(3).y);
            Assert.Equal(Fence.NO_FENCE, world[34, 2].GetFenceID()); // level 1: no fence

            while (Account.Instance.PlayerLevel < 7) Account.Instance.AddXP(10);
            Assert.True(Engine.Click("fenceMenuArrowButton")); // opens the fence menu
            Assert.True(Engine.Click("fenceButton3"));
            Engine.Drag(screen(1).x, screen(1).y, screen(3).x, screen(3).y);
            Assert.Equal(3, world[34, 2].GetFenceID());
            // Closing the tool is what saves the fences. The save data is read after a few frames.
            Assert.True(Engine.Click("cancelButton"));
            Engine.Frames(5);
            WorldSaveData saved = WorldSaveData.LoadSaveData();
            // The fence info is a flat array indexed x * worldSize + y, so tile (34, 2) is at 34 *
            // worldSize + 2.
            Assert.Equal(3, WorldSaveData.ConvertFenceIDCharToFenceIDInt(saved.worldBlockFenceInfo[34 * saved.worldSize + 2]));
            Assert.Empty(Engine.Exceptions);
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

            // A second world, built only from the save, so both values must come from SaveWorld.
            World reloaded = NewWorld();
            Assert.True(reloaded.GetBlockAtPosition(position).IsUsingPathTexture());
            Assert.Equal(2, reloaded.GetBlockAtPosition(position + new Vector3(10f, 0f, 0f)).GetFenceID());
        }
    }
}
