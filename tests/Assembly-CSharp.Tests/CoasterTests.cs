using System.IO;
using Dreamteck.Splines;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>Issue 11: a coaster built from the start as a player builds it: its station card from the build menu, the
    /// builder's views and touches, its test run, its save file and the weekly challenge.</summary>
    public class CoasterTests : GameTest
    {
        private SplineComputer track;
        private Vector3 station, forward, side;

        /// <summary>From the start: the tutorial skipped, the build menu's coaster filter, the wooden station card
        /// confirmed; the builder opens on the station's free node, which the player unselects before panning the camera
        /// north over where the track goes.</summary>
        private void EnterTheBuilderFromTheBuildMenu()
        {
            StartToPark();
            Engine.Send("Tutorial", "UI_Skip", null);
            Engine.Seconds(2f);
            Engine.Send("CardOpening(Clone)", "UI_Skip", null);
            Engine.Seconds(2f);
            Engine.Send("CardOpening(Clone)", "UI_Close", null);
            Engine.Seconds(2f);
            Assert.True(Engine.Send("MainHUDView", "UI_BuildButton", null));
            Engine.Seconds(1f);
            Assert.True(Engine.Send("peMainFilterButtons1", "UI_ButtonTapped", null)); // Coaster
            Engine.Seconds(1f);
            Assert.True(Engine.Send("peDataListElementPrefab_CoasterWooden01_BYO", "UI_OnClick", null));
            Engine.Seconds(1f);
            Assert.True(Engine.Send("ParkEditorView", "UI_ConfirmButton", null));
            Engine.Seconds(1f);
            Engine.Send("Tutorial", "UI_Skip", null); // the weekly challenge's hint

            track = Engine.Find("Track").GetComponent<SplineComputer>();
            station = track.GetPoint(0).position;
            forward = (track.GetPoint(1).position - station).normalized;
            side = Vector3.Cross(Vector3.up, forward);
            Assert.Equal("Track piece selected", Text("headerText"));
            Assert.True(Engine.Send("CoasterBuildingView", "UI_UnselectNode", null));
            // the camera panned until the track's corners are on screen (a drag with no node selected pans it)
            Vector3 far = track.GetPoint(2).position + side * 12f, near = station + side * 6f + forward * 6f;
            for (int i = 0; i < 10 && !(OnScreen(far) && OnScreen(near)); i++)
            {
                Vector3 middle = Camera.main.WorldToScreenPoint((far + near) / 2f);
                Engine.Drag(Mathf.Clamp(middle.x, 100f, 1180f), Mathf.Clamp(middle.y, 100f, 620f), 640f, 480f);
                Engine.Seconds(1f);
            }
        }

        /// <summary>Taps the card of that id in the builder's card selection view.</summary>
        private static void Pick(string id)
        {
            Engine.Frames(2);
            ParkEntityDataButton card = System.Array.Find(Engine.Find("SpecialInsertSelectionView").GetComponentsInChildren<ParkEntityDataButton>(),
                b => b.entity != null && b.entity.identificationName == id);
            card.UI_OnClick();
            Engine.Frames(5);
        }

        private static bool OnScreen(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            return screen.z > 0f && screen.x > 40f && screen.x < 1240f && screen.y > 40f && screen.y < 680f;
        }

        private static string Text(string name) => Engine.Find(name).GetComponent<Text>().text;

        private static void Tap(Vector3 world)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(world);
            Assert.InRange(screen.x, 0f, 1280f);
            Assert.InRange(screen.y, 0f, 720f);
            Engine.Touch(screen.x, screen.y);
        }

        [Fact]
        public void ACoasterBuiltFromTheBuildMenuIsTestedSavedAndLoadedBack()
        {
            EnterTheBuilderFromTheBuildMenu();
            Vector3 free = track.GetPoint(2).position, corner = free + side * 12f, last = station + side * 12f + forward * 12f;
            Vector3 extra = station + side * 16f + forward * 8f;
            Tap(free); // selects the free node: taps on the ground now lay nodes after it
            Tap(corner);
            Tap(last);
            Assert.Equal(5, track.pointCount);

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
            Assert.True(Engine.Send("SpecialInsertSelectionView", "UI_CloseView", null));
            Assert.True(Engine.Send("CoasterBuildingView", "UI_TrainModifier", null));
            Pick("CoasterWooden01_TrainLong");
            Assert.True(Engine.Send("SpecialInsertSelectionView", "UI_CloseView", null));
            Engine.Frames(5);

            Tap(CoasterEditor.CoasterGridBlockPosition(last)); // selected again: one more node, then a tap near the station closes the track
            Tap(extra);
            Tap(station + side * 6f + forward * 6f);
            Assert.True(track.isClosed);
            Assert.Equal("Coaster closed", Text("coasterTrackCompletionText"));

            // the last node removed through the view's button opens the track again; leaving it open asks first
            int count = track.pointCount;
            Tap(CoasterEditor.CoasterGridBlockPosition(extra)); // where the node stands
            Assert.True(Engine.Send("CoasterBuildingView", "UI_removeNode", null));
            Assert.Equal(count - 1, track.pointCount);
            Assert.False(track.isClosed);
            Assert.Equal("Coaster opened", Text("coasterTrackCompletionText"));
            Assert.True(Engine.Send("CoasterBuildingView", "UI_ExitMode", null));
            Assert.NotNull(Engine.Find("GameDialogView"));
            Assert.True(Engine.Send("GameDialogView", "CloseDialog", null));
            Engine.Frames(5);
            Tap(CoasterEditor.CoasterGridBlockPosition(last));
            Tap(extra);
            Tap(station + side * 6f + forward * 6f);
            Assert.True(track.isClosed);

            Assert.True(Engine.Send("CoasterBuildingView", "UI_RunTest", null));
            Engine.Frames(5);
            CoasterBrick brick = Object.FindObjectOfType<CoasterBuildingView>().entity.construction.GetBrick<CoasterBrick>();
            Assert.True(brick.TrackLayoutParameters.completed);
            Assert.True(brick.ExcitementSpecialInsertBonus > 0);
            Assert.True(Engine.Find("coasterEditEINResultsView").activeInHierarchy);
            Assert.True(Engine.Send("coasterEditEINResultsView", "UI_EINResultsMoreInfoButton", null));
            Assert.Equal(brick.TrackLayoutParameters.drops.ToString(), Text("dropCountText"));
            Assert.True(Engine.Send("coasterEditEINResultsView", "UI_CloseEINResultsMoreInfoButton", null));
            Assert.Equal(brick.Excitement.ToString(), Text("excitementValueText"));
            Assert.Equal(brick.Intensity.ToString(), Text("intensityValueText"));
            Assert.Equal(brick.Nausea.ToString(), Text("nauseaValueText"));
            // the weekly challenge read the tested coaster
            Assert.Equal(brick.Excitement, ChallengeManager.Instance.currentE);
            Assert.Equal(Mathf.CeilToInt((float)track.CalculateLength()), Mathf.RoundToInt(ChallengeManager.Instance.currentLength));

            Assert.True(Engine.Send("CoasterBuildingView", "UI_EINResultsValidateButton", null));
            Engine.Seconds(1f);
            Assert.Null(Engine.Find("CoasterBuildingView"));
            Assert.Null(Engine.Find("Track Control Nodes"));
            int posts = track.GetComponentInChildren<CoasterSupportsManager>().PostCount; // the supports under the nodes
            Assert.True(posts > 0);
            ParkEntity coaster = brick.entity;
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
            Assert.Empty(Engine.Exceptions);
        }
    }
}
