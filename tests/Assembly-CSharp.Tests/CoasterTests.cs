using System.IO;
using System.Linq;
using Dreamteck.Splines;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>A coaster built from the start as a player builds it: its station card from the build menu, the
    /// builder's views and touches, its test run, its save file and the weekly challenge.</summary>
    public class CoasterTests : GameTest
    {
        /// <summary>
        /// Set only by EnterTheBuilderFromTheBuildMenu. xUnit builds a new instance for each test,
        /// so no value carries over from one test to the next.
        /// </summary>
        private SplineComputer track;
        /// <summary>
        /// station is the track's first point, and forward runs from it toward the second point.
        /// side is Cross(up, forward): for a forward of (0, 0, 1) it is (1, 0, 0). corner, last and
        /// extra are set only by LayTwoNodes.
        /// </summary>
        private Vector3 station, forward, side, corner, last, extra;

        /// <summary>From the start: the tutorial skipped, the build menu's coaster filter, the type's category (Wooden,
        /// Metallic), its station card confirmed (beside the entrance: the camera panned there first, the station three
        /// rows up from the entrance row); the builder opens on the station's free node, which the player unselects
        /// before panning the camera north over where the track goes.</summary>
        private void EnterTheBuilderFromTheBuildMenu(string type = "Wooden", bool besideTheEntrance = false)
        {
            // The build menu is used only once the tutorial is skipped and its pack is closed.
            StartToParkPastTheTutorial();
            if (besideTheEntrance) PanToEntrance();
            BaseCoasterData card = (BaseCoasterData)CardDatabase.GetCardByIdentificationName("Coaster" + type + "01_BYO");
            while (Evrivik.RCTM.Player.Account.Instance.PlayerLevel < card.levelUnlock) Evrivik.RCTM.Player.Account.Instance.AddXP(10); // the coaster's level
            Evrivik.RCTM.Player.Wallet.Instance.AddSoftCurrency(card.placingCost); // and its coins
            // Send's result is asserted each time, so a missing receiver fails at this step rather
            // than later.
            Assert.True(Engine.Send("MainHUDView", "UI_BuildButton", null));
            Engine.Seconds(1f);
            Assert.True(Engine.Send("peMainFilterButtons1", "UI_ButtonTapped", null)); // Coaster
            Engine.Seconds(1f);
            Assert.True(Engine.Click("categoryButtonPrefab_" + type));
            Engine.Seconds(1f);
            Assert.True(Engine.Send("peDataListElementPrefab_" + card.identificationName, "UI_OnClick", null));
            Engine.Seconds(1f);
            // the station dragged four tiles toward the entrance, onto the park's own land
            Vector3 placed = Engine.Find(card.identificationName).transform.position + new Vector3(2f, 0f, 2f);
            // The drag runs 30 units forward when building beside the entrance, otherwise 40 back.
            // Both ends are screen points taken from world points, so the drag follows wherever
            // the camera is.
            Vector3 from = Camera.main.WorldToScreenPoint(placed), to = Camera.main.WorldToScreenPoint(placed + (besideTheEntrance ? Vector3.forward * 30f : Vector3.back * 40f));
            Engine.Drag(from.x, from.y, to.x, to.y);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Seconds(1f);
            // Not asserted: this hint may not be on screen.
            Engine.Send("Tutorial", "UI_Skip", null); // the weekly challenge's hint

            track = Engine.Find("Track").GetComponent<SplineComputer>();
            station = track.GetPoint(0).position;
            forward = (track.GetPoint(1).position - station).normalized;
            side = Vector3.Cross(Vector3.up, forward);
            // The builder opens with a node already selected.
            Assert.Equal("Track piece selected", Text("headerText"));
            // Unselected first: while a node is selected, the drags in Pan would not pan the
            // camera.
            Assert.True(Engine.Send("CoasterBuildingView", "UI_UnselectNode", null));
            // the camera panned until the track's corners are on screen (a drag with no node selected pans it)
            Pan(track.GetPoint(2).position + side * 12f, station + side * 6f + forward * 6f);
        }

        /// <summary>Drags the camera until both points are on screen.</summary>
        private static void Pan(Vector3 far, Vector3 near)
        {
            // At most ten drags, stopping once both points are on screen. Nothing is asserted
            // here; a later Tap asserts its own point.
            for (int i = 0; i < 10 && !(OnScreen(far) && OnScreen(near)); i++)
            {
                Vector3 middle = Camera.main.WorldToScreenPoint((far + near) / 2f);
                // The drag starts from the midpoint's screen position and ends at (640, 480). The
                // start is clamped inside the screen: a midpoint at (1500, 50) starts the drag at
                // (1180, 100).
                Engine.Drag(Mathf.Clamp(middle.x, 100f, 1180f), Mathf.Clamp(middle.y, 100f, 620f), 640f, 480f);
                Engine.Seconds(1f);
            }
        }

        /// <summary>Into the builder, then the station's free node tapped and two nodes laid after it, at the corner and
        /// the last corner: the track closes when the extra node and a node near the station are laid.</summary>
        private void LayTwoNodes(string type = "Wooden", bool besideTheEntrance = false)
        {
            EnterTheBuilderFromTheBuildMenu(type, besideTheEntrance);
            // Points 0 to 2 are laid by the builder; point 2 is the free node.
            Vector3 free = track.GetPoint(2).position;
            corner = free + side * 12f;
            last = station + side * 12f + forward * 12f;
            extra = station + side * 16f + forward * 8f;
            Tap(free); // selects the free node: taps on the ground now lay nodes after it
            Tap(corner);
            Tap(last);
            // Three points from the builder plus corner and last make five, so last is point 4.
            Assert.Equal(5, track.pointCount);
        }

        /// <summary>Taps the extra node, then near the station: the track closes.</summary>
        private void CloseTheTrack()
        {
            Tap(extra);
            // The same point that Pan kept on screen when entering the builder.
            Tap(station + side * 6f + forward * 6f);
        }

        private static bool OnScreen(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            // z above zero means the point is in front of the camera. There is a 40 pixel margin
            // inside the 1280 by 720 screen.
            return screen.z > 0f && screen.x > 40f && screen.x < 1240f && screen.y > 40f && screen.y < 680f;
        }

        private static string Text(string name) => Engine.Find(name).GetComponent<Text>().text;

        private static void Tap(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            // A point off screen fails here instead of touching somewhere else.
            Assert.InRange(screen.x, 0f, 1280f);
            Assert.InRange(screen.y, 0f, 720f);
            Engine.Touch(screen.x, screen.y);
        }

        /// <summary>A station modifier the player does not own is not picked: the station keeps none.</summary>
        [Fact]
        public void AStationModifierNotOwnedIsNotPicked()
        {
            EnterTheBuilderFromTheBuildMenu();
            Assert.True(Engine.Send("CoasterBuildingView", "UI_StationModifier", null));
            Pick("CoasterWooden01_StationLodge");
            // After the pick, the brick still has no station modifier.
            Assert.Null(Object.FindObjectOfType<CoasterBuildingView>().entity.construction.GetBrick<CoasterBrick>().GetCoasterStationModifierData());
            // Any exception the game raised during the test fails it.
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The closed track tested, then its last corner's node banked and raised by drags from its widgets'
        /// twist and height handles: the next test run's E/I/N are not the flat track's.</summary>
        [Fact]
        public void ANodeBankedAndRaisedByItsHandlesChangesTheCoastersStats()
        {
            LayTwoNodes();
            CloseTheTrack();
            Assert.True(Engine.Click("runTestButton"));
            CoasterBrick brick = Object.FindObjectOfType<CoasterBuildingView>().entity.construction.GetBrick<CoasterBrick>();
            // The stats are copied now, because the brick's properties are read again after the
            // second test run.
            int[] flat = { brick.Excitement, brick.Intensity, brick.Nausea };

            Assert.True(Engine.Click("editButton"));
            // The node is selected by tapping the grid block position of last, where it was laid.
            Tap(CoasterEditor.CoasterGridBlockPosition(last));
            Vector3 handle = Engine.Find("twistWidget").transform.position;
            Engine.Drag(handle.x, handle.y, handle.x + 100f, handle.y);
            // Point 4 is the last corner; its normal tilted more than 20 degrees from up shows the
            // bank.
            Assert.True(Vector3.Angle(Vector3.up, track.GetPoint(4).normal) > 20f);
            handle = Engine.Find("heightWidget").transform.position;
            Engine.Drag(handle.x, handle.y, handle.x, handle.y + 400f);
            Assert.True(track.GetPoint(4).position.y > 20f);
            Assert.True(Engine.Click("unselectNodeButton"));
            Assert.True(Engine.Click("runTestButton"));
            // xUnit compares the arrays element by element, so this passes if any one of the three
            // stats differs.
            Assert.NotEqual(flat, new[] { brick.Excitement, brick.Intensity, brick.Nausea });
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The Steel Coaster's card (level 7) from the build menu's Steel category: its track laid with its
        /// steel supports, closed and tested.</summary>
        [Fact]
        public void ASteelCoasterIsBuiltAndClosed()
        {
            // The category is named "Metallic", while the builder's header reads "Steel Coaster".
            LayTwoNodes("Metallic");
            CloseTheTrack();
            Assert.True(track.isClosed);
            Assert.Equal("Steel Coaster", Text("headerText"));
            Assert.True(track.GetComponentInChildren<CoasterSupportsManager>().PostCount > 0);
            Assert.True(Engine.Click("runTestButton"));
            Assert.True(Object.FindObjectOfType<CoasterBuildingView>().entity.construction.GetBrick<CoasterBrick>().TrackLayoutParameters.completed);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>A coaster closed and left opens; joined by a path to the entrance's, guests ride it and pay
        /// (its cash grows) and its panel no longer calls it unfinished.</summary>
        [Fact]
        public void AFinishedCoasterIsRiddenByGuests()
        {
            // Built beside the entrance so that the path joining them stays short.
            LayTwoNodes(besideTheEntrance: true);
            CloseTheTrack();
            Assert.True(Engine.Send("CoasterBuildingView", "UI_ExitMode", null)); // a closed track leaves at once
            Engine.Seconds(1f);
            Assert.True(Engine.Send("ParkEntitySelectionView", "UI_CancelButton", null));
            ParkEntity coaster = track.GetComponentInParent<ParkEntityComponent>().ParkEntity;
            World world = ParkManager.currentParkManager.GetWorld();
            Engine.Drag(640, 10, 640, 710); // the camera, close over the station as the builder left it, drawn back south
            Engine.Frames(15);
            // Tiles (32, 1) and (32, 2) are the path's ends. Both and the coaster are kept on
            // screen before the drag.
            Pan(world[32, 1].Get3DPosition(), coaster.gameObject.transform.position);
            Vector3 from = Camera.main.WorldToScreenPoint(world[32, 1].Get3DPosition()), to = Camera.main.WorldToScreenPoint(world[32, 2].Get3DPosition());
            Assert.True(Engine.Send("MainHUDView", "UI_TerraformButton", null));
            Engine.Drag(from.x, from.y, to.x, to.y); // a path from the entrance's up to the station
            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_CancelButton", null));

            Assert.True(coaster.ConnectedToEntrance);
            BasicBrick ride = coaster.construction.GetBrick<BasicBrick>();
            // At most 3600 frames, ending early once a guest is inside. Cash is checked only after
            // that.
            for (int i = 0; i < 30 * 120 && ride.PeepsInEntity == 0; i++) Engine.Frame(); // guests come in and ride
            Assert.True(ride.PeepsInEntity > 0);
            Assert.True(coaster.construction.GetBrick<CollectableBrick>().Cash > 0f);
            Tap(coaster.gameObject.transform.position);
            Engine.Frames(2);
            Assert.NotNull(Engine.Find("infoPanelLarge/moneyBarGroup")); // its cash, where an unfinished coaster's message stands
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// A closed coaster recoloured part by part from its info panel. Its builder is entered
        /// again, and the colours come back after a new start.
        /// </summary>
        [Fact]
        public void ACoasterIsRecolouredFromItsInfoPanelAndItsBuilderEnteredAgain()
        {
            LayTwoNodes();
            CloseTheTrack();
            Assert.True(track.isClosed);
            Assert.True(Engine.Send("CoasterBuildingView", "UI_ExitMode", null)); // a closed track leaves at once
            Engine.Seconds(1f);
            Assert.True(Engine.Send("ParkEntitySelectionView", "UI_CancelButton", null));
            Engine.Frames(5);

            // the station tapped: its panel's colour button lists the colour cards; each card picked colours the chosen part
            ParkEntity coaster = track.GetComponentInParent<ParkEntityComponent>().ParkEntity;
            Vector3 middle = coaster.gameObject.transform.position;
            Pan(middle, middle);
            Tap(middle);
            Engine.Frames(2);
            Assert.True(Engine.Find("colorSelectionButton").activeInHierarchy);
            Assert.True(Engine.Send("infoPanelLarge", "UI_ColorSelectionButton", null));
            Engine.Frames(2);
            // One button for each colour card, with no more and no fewer.
            Assert.Equal(CardDatabase.ColorDatabase.Count, Engine.Find("ChangeColorView").GetComponentsInChildren<ParkEntityDataButton>().Length); // no blank card
            CoasterBrick brick = coaster.construction.GetBrick<CoasterBrick>();
            Color red = ((ColorData)CardDatabase.GetCardByIdentificationName("Color_Red")).GetCardColor();
            Color blue = ((ColorData)CardDatabase.GetCardByIdentificationName("Color_Blue")).GetCardColor();
            Pick("Color_Red", "ChangeColorView"); // the spine, chosen when the view opens
            Assert.True(Engine.Send("ChangeColorView", "SelectTrackRailUi", null));
            Pick("Color_Blue", "ChangeColorView");
            Assert.True(Engine.Send("ChangeColorView", "SelectSupportUi", null));
            Pick("Color_Red", "ChangeColorView");
            Assert.True(Engine.Send("ChangeColorView", "SelectStationUi", null));
            Pick("Color_Blue", "ChangeColorView");
            // The picks alternate red, blue, red, blue over spine, rail, supports and station, in
            // that order.
            Assert.Equal(new Color?[] { red, blue, red, blue }, new[] { brick.TrackSpineColor, brick.TrackRailColor, brick.SupportColor, brick.StationColor });
            Assert.Equal(blue, Engine.Find("TrackRailColor").GetComponent<Image>().color);
            Material support = track.GetComponentInChildren<CoasterSupportsManager>().GetComponentInChildren<MeshRenderer>().material;
            Assert.Equal(new[] { red, blue, red }, new[] { support.GetColor("_ChannelR"), support.GetColor("_ChannelG"), support.GetColor("_ChannelB") }); // the track's zones: spine, rail, supports
            Assert.Equal(blue, coaster.gameObject.GetComponentInChildren<CoasterStationVisuals>().GetComponentInChildren<MeshRenderer>().material.GetColor("_ChannelR")); // the station's model
            Assert.True(Engine.Send("ChangeColorView", "CloseUi", null));
            Engine.Frames(5);
            // Closing destroys the view, not merely hides it.
            Assert.Null(Engine.Find("ChangeColorView"));

            // tapped again, its panel's builder button takes the player back into the builder, on the closed track
            Tap(middle);
            Engine.Frames(2);
            Assert.True(Engine.Send("infoPanelLarge", "UI_CoasterBuilderButton", null));
            Engine.Frames(5);
            Assert.Equal("Coaster closed", Text("coasterTrackCompletionText"));
            Assert.NotNull(Engine.Find("Track Control Nodes"));
            Assert.Empty(Engine.Exceptions);

            // the colours are kept with the coaster's saved data; a second start colours its parts again
            NewProcess();
            StartToPark();
            Engine.Seconds(2f);
            SplineComputer loaded = Engine.Find("Track").GetComponent<SplineComputer>();
            brick = loaded.GetComponentInParent<ParkEntityComponent>().ParkEntity.construction.GetBrick<CoasterBrick>();
            Assert.Equal(new Color?[] { red, blue, red, blue }, new[] { brick.TrackSpineColor, brick.TrackRailColor, brick.SupportColor, brick.StationColor });
            support = loaded.GetComponentInChildren<CoasterSupportsManager>().GetComponentInChildren<MeshRenderer>().material;
            Assert.Equal(new[] { red, blue, red }, new[] { support.GetColor("_ChannelR"), support.GetColor("_ChannelG"), support.GetColor("_ChannelB") });
            Assert.Equal(blue, loaded.GetComponentInParent<ParkEntityComponent>().GetComponentInChildren<CoasterStationVisuals>().GetComponentInChildren<MeshRenderer>().material.GetColor("_ChannelR"));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>
        /// The full build from the build menu: a mirrored insert, owned modifiers, a node removed
        /// and laid again, the test results, the weekly challenge, the save file and the load on a
        /// second start.
        /// </summary>
        [Fact]
        public void ACoasterBuiltFromTheBuildMenuIsTestedSavedAndLoadedBack()
        {
            LayTwoNodes(besideTheEntrance: true);

            // a special insert after the middle node, from the selection view, then mirrored
            Tap(CoasterEditor.CoasterGridBlockPosition(corner));
            Assert.True(Engine.Send("CoasterBuildingView", "UI_specialInsert", null));
            Pick("SpecialInsert_Wooden_CamelBack01");
            Assert.Null(Engine.Find("SpecialInsertSelectionView"));
            SpecialtyPiece piece = track.GetComponent<SpecialtyPiecesContainer>().Pieces[0];
            Assert.True(Engine.Find("mirrorSpecialPieceButton").activeInHierarchy);
            Assert.True(Engine.Send("CoasterBuildingView", "UI_specialMirror", null));
            Assert.True(piece.GetSpecialtyPieceData().isMirrored);
            Assert.True(Engine.Send("CoasterBuildingView", "UI_UnselectNode", null));

            // the station's and the train's modifiers, cards the player owns, from the same view
            CardInventory.Instance.AddCard(new Card(CardDatabase.GetCardByIdentificationName("CoasterWooden01_StationLodge"), 1));
            CardInventory.Instance.AddCard(new Card(CardDatabase.GetCardByIdentificationName("CoasterWooden01_TrainLong"), 1));
            Assert.True(Engine.Send("CoasterBuildingView", "UI_StationModifier", null));
            Pick("CoasterWooden01_StationLodge");
            Assert.All(Engine.Find("SpecialInsertSelectionView").GetComponentsInChildren<ParkEntityDataButton>(), b => Assert.NotNull(b.entity)); // no blank card
            Assert.True(Engine.Send("SpecialInsertSelectionView", "UI_CloseView", null));
            Assert.True(Engine.Send("CoasterBuildingView", "UI_TrainModifier", null));
            Pick("CoasterWooden01_TrainLong");
            Assert.True(Engine.Send("SpecialInsertSelectionView", "UI_CloseView", null));
            Engine.Frames(5);

            Tap(CoasterEditor.CoasterGridBlockPosition(last)); // selected again: one more node, then a tap near the station closes the track
            CloseTheTrack();
            Assert.True(track.isClosed);
            Assert.Equal("Coaster closed", Text("coasterTrackCompletionText"));

            // the last node removed through the view's button opens the track again; leaving it open asks first
            int count = track.pointCount;
            Tap(CoasterEditor.CoasterGridBlockPosition(extra)); // where the node stands
            Assert.True(Engine.Send("CoasterBuildingView", "UI_removeNode", null));
            Assert.Equal(count - 1, track.pointCount);
            Assert.False(track.isClosed);
            Assert.Equal("Coaster opened", Text("coasterTrackCompletionText"));
            // Leaving with an open track brings up a dialog. Closing that dialog keeps the player
            // in the builder.
            Assert.True(Engine.Send("CoasterBuildingView", "UI_ExitMode", null));
            Assert.NotNull(Engine.Find("GameDialogView"));
            Assert.True(Engine.Send("GameDialogView", "CloseDialog", null));
            Engine.Frames(5);
            Tap(CoasterEditor.CoasterGridBlockPosition(last));
            CloseTheTrack();
            Assert.True(track.isClosed);

            Assert.True(Engine.Send("CoasterBuildingView", "UI_RunTest", null));
            Engine.Frames(5);
            CoasterBrick brick = Object.FindObjectOfType<CoasterBuildingView>().entity.construction.GetBrick<CoasterBrick>();
            Assert.True(brick.TrackLayoutParameters.completed);
            Assert.True(brick.ExcitementSpecialInsertBonus > 0);
            Assert.True(Engine.Find("coasterEditEINResultsView").activeInHierarchy);
            // the banner counts up by itself, step by step, to the coaster's totals and their ratings
            var titles = new System.Collections.Generic.List<string> { Text("testResultsTitle") };
            // Three hundred frames, recording each title that differs from the one before it.
            // Repeats collapse, so the list holds the titles in the order shown.
            for (int i = 0; i < 30 * 10; i++, Engine.Frame())
                if (titles[titles.Count - 1] != Text("testResultsTitle")) titles.Add(Text("testResultsTitle"));
            Assert.Equal(new[] { "base_set", "special_insert", "design", "total_score" }.Select(k => Localization.Instance.GetLocalizedString("view__coaster_result__" + k)), titles);
            // Compared as space-joined text, the same form the views display.
            Assert.Equal(string.Join(" ", brick.Excitement, brick.Intensity, brick.Nausea), string.Join(" ", Text("excitementValueText"), Text("intensityValueText"), Text("nauseaValueText")));
            Assert.NotNull(Engine.Find("nauseaRatingText"));
            Assert.True(Engine.Send("coasterEditEINResultsView", "UI_EINResultsMoreInfoButton", null));
            Assert.Equal(brick.TrackLayoutParameters.drops.ToString(), Text("dropCountText"));
            Assert.True(Engine.Send("coasterEditEINResultsView", "UI_CloseEINResultsMoreInfoButton", null));
            Assert.Equal(brick.Excitement.ToString(), Text("excitementValueText"));
            // the weekly challenge read the tested coaster
            Assert.Equal(brick.Excitement, ChallengeManager.Instance.currentE);
            // The track's length is rounded up, and the challenge's length is rounded to nearest.
            // A track of 87.2 gives 88, which a currentLength of 87.6 matches.
            Assert.Equal(Mathf.CeilToInt((float)track.CalculateLength()), Mathf.RoundToInt(ChallengeManager.Instance.currentLength));
            // the builder's challenge widget shows the week's challenge and its goals against the tested coaster; its detail opens and closes
            string widget = "CoasterBuildingView/challengeWidget/panel/";
            Assert.Equal(Localization.Instance.GetLocalizedString(ChallengeManager.Instance.GetCurrentChallenge().locId), Text(widget + "title"));
            Assert.Equal(Localization.Instance.GetLocalizedString("view__coaster_challenge__description"), Text(widget + "description"));
            // Found through its parent's transform: Transform.Find also finds a child that is
            // inactive.
            GameObject goals = Engine.Find("CoasterBuildingView/challengeWidget/panel").transform.Find("goals").gameObject;
            Assert.False(goals.activeSelf);
            Assert.True(Engine.Send("CoasterBuildingView/challengeWidget", "UI_OpenCloseDetail", null));
            Assert.True(goals.activeInHierarchy);
            Assert.Equal("Min. length", Text(widget + "goals/lengthGoal/lengthLabel"));
            // The value begins with the rounded current length, wrapped in a rich-text colour tag.
            Assert.StartsWith("<color=#045B72ff>" + Mathf.RoundToInt(ChallengeManager.Instance.currentLength) + "</color>", Text(widget + "goals/lengthGoal/lengthValue"));
            Assert.NotNull(Engine.Find(widget + "goals/lengthGoal/lengthValid"));
            Assert.True(Engine.Send("CoasterBuildingView/challengeWidget", "UI_OpenCloseDetail", null));
            Assert.False(goals.activeSelf);

            // Validating closes the builder, and it writes the save file checked below.
            Assert.True(Engine.Send("CoasterBuildingView", "UI_EINResultsValidateButton", null));
            Engine.Seconds(1f);
            Assert.Null(Engine.Find("CoasterBuildingView"));
            Assert.Null(Engine.Find("Track Control Nodes"));
            int posts = track.GetComponentInChildren<CoasterSupportsManager>().PostCount; // the supports under the nodes
            Assert.True(posts > 0);
            ParkEntity coaster = brick.entity;
            // The file name is the identification name followed by the instance number: a name N
            // with instance 2 gives "N2.gd".
            string file = Path.Combine(DataFolder, "SaveFolder", coaster.parkEntityData.identificationName + coaster.instanceNumber + ".gd");
            Assert.True(File.Exists(file), file);
            Assert.Empty(Engine.Exceptions);

            // a second start in the same data folder lays the track back, closed, with its insert, modifiers and supports
            SplinePoint[] points = track.GetPoints();
            NewProcess();
            StartToPark();
            Engine.Seconds(2f);
            SplineComputer loaded = Engine.Find("Track").GetComponent<SplineComputer>();
            Assert.True(loaded.isClosed);
            Assert.Equal(points.Length, loaded.pointCount);
            Assert.Equal(points[4].position, loaded.GetPoint(4).position);
            Assert.NotNull(loaded.GetComponentInChildren<Train>()); // its train runs
            Assert.True(loaded.GetComponentInChildren<CoasterSupportsManager>().PostCount >= posts);
            CoasterBrick loadedBrick = loaded.GetComponentInParent<ParkEntityComponent>().ParkEntity.construction.GetBrick<CoasterBrick>();
            Assert.Equal("CoasterWooden01_StationLodge", loadedBrick.GetCoasterStationModifierData().identificationName);
            Assert.Equal("CoasterWooden01_TrainLong", loadedBrick.GetTrainIDToUse());
            Assert.True(loaded.GetComponent<SpecialtyPiecesContainer>().Pieces[0].GetSpecialtyPieceData().isMirrored);
            Assert.Equal(brick.ExcitementSpecialInsertBonus, loadedBrick.ExcitementSpecialInsertBonus); // its bonus counted as when added
            // before a new test its panel shows the totals it was saved with, the station modifier's storage in; a test
            // of the unchanged track from the panel's builder button gives them again (the insert's bonus counted)
            string saved = string.Join(" ", brick.Excitement, brick.Intensity, brick.Nausea, brick.Storage);
            // With the Lodge Station in, storage is above the coaster's base storage.
            Assert.True(brick.Storage > brick.baseCoasterData.Storage);
            // After a new start the camera is back over the map's centre.
            PanToEntrance();
            Vector3 middle = loadedBrick.entity.gameObject.transform.position;
            Pan(middle, middle);
            Tap(middle);
            Engine.Frames(2);
            Assert.Equal(saved, string.Join(" ", Text("infoPanelLarge/excitementValueText"), Text("infoPanelLarge/intensityValueText"), Text("infoPanelLarge/nauseaValueText"), loadedBrick.Storage));
            Assert.True(Engine.Click("coasterEditButton"));
            Engine.Frames(5);
            Assert.True(Engine.Click("runTestButton"));
            Assert.Equal(saved, string.Join(" ", loadedBrick.Excitement, loadedBrick.Intensity, loadedBrick.Nausea, loadedBrick.Storage));
            Assert.True(Engine.Click("editButton"));
            Assert.True(Engine.Click("stationModiferButton"));
            Pick("CoasterWooden01_Station"); // the Lodge Station taken off takes its bonus with it
            Assert.Equal(brick.baseCoasterData.Storage, loadedBrick.Storage);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
