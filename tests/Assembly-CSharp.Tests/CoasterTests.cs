using System.IO;
using Dreamteck.Splines;
using Evrivik.RCTM.Cardulum;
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
            Vector3 free = track.GetPoint(2).position;
            Tap(free); // selects the free node: taps on the ground now lay nodes after it
            Tap(free + side * 12f);
            Tap(station + side * 12f + forward * 12f);
            Assert.Equal(5, track.pointCount);

            // the last node removed through the view's button, then laid again
            Assert.True(Engine.Send("CoasterBuildingView", "UI_removeNode", null));
            Assert.Equal(4, track.pointCount);
            Tap(free + side * 12f); // the node before it, selected, lays it again
            Tap(station + side * 12f + forward * 12f);
            Assert.Equal(5, track.pointCount);
            Assert.Equal("Coaster opened", Text("coasterTrackCompletionText"));

            // leaving with the track open asks first
            Assert.True(Engine.Send("CoasterBuildingView", "UI_ExitMode", null));
            Assert.NotNull(Engine.Find("GameDialogView"));
            Assert.True(Engine.Send("GameDialogView", "CloseDialog", null));
            Engine.Frames(5);

            Tap(station + side * 6f + forward * 6f); // near the station: the track closes
            Assert.True(track.isClosed);
            Assert.Equal("Coaster closed", Text("coasterTrackCompletionText"));

            Assert.True(Engine.Send("CoasterBuildingView", "UI_RunTest", null));
            Engine.Frames(5);
            CoasterBrick brick = Object.FindObjectOfType<CoasterBuildingView>().entity.construction.GetBrick<CoasterBrick>();
            Assert.True(brick.TrackLayoutParameters.completed);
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
            ParkEntity coaster = brick.entity;
            string file = Path.Combine(DataFolder, "SaveFolder", coaster.parkEntityData.identificationName + coaster.instanceNumber + ".gd");
            Assert.True(File.Exists(file), file);
            Assert.Empty(Engine.Exceptions);

            // a second start in the same data folder lays the track back, closed, with its stats
            SplinePoint[] points = track.GetPoints();
            NewProcess();
            StartToPark();
            Engine.Seconds(2f);
            SplineComputer loaded = Engine.Find("Track").GetComponent<SplineComputer>();
            Assert.True(loaded.isClosed);
            Assert.Equal(points.Length, loaded.pointCount);
            Assert.Equal(points[4].position, loaded.GetPoint(4).position);
            Assert.NotNull(loaded.GetComponentInChildren<Train>()); // its train runs
            Assert.Empty(Engine.Exceptions);
        }
    }
}
