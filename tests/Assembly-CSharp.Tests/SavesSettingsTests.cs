using System.IO;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Object = UnityEngine.Object;
using Xunit;

namespace Assembly_CSharp.Tests
{
    /// <summary>Saves, settings, camera, day and night, seasons and the debug views, from the game's start.</summary>
    public class SavesSettingsTests : GameTest
    {
        static bool DayNightCycles() => Engine.Find("dayNightLightsAnimator").GetComponent<Animator>().enabled;

        /// <summary>Title data naming Christmas as the season.</summary>
        void WriteXmasTitleData() => File.WriteAllText(Path.Combine(DataFolder, "PlayFabTitleData.json"), "{\"androidMinVersion\": \"1.0.0\", \"iosMinVersion\": \"1.0.0\", " +
            "\"Seasonal\": \"Xmas\", \"VersionInfo\": {\"fileNames\": [], \"versions\": [], \"packets\": []}}");

        /// <summary>A reload request (as TimeManager makes after a long absence) reloads the park; from level 4 the
        /// reloaded park has day and night (its lights' animator plays the day, whose events bring the night and the
        /// day), the lamps of a path painted at night light up, and the day puts them out.</summary>
        [Fact]
        public void AReloadRequestReloadsTheParkAndFromLevelFourNightLightsThePathLamps()
        {
            // StartToParkPastTheTutorial leaves the player below level 4, so the first park has no
            // day and night yet. The cycle asserted after the reload comes from the reload
            // together with the level.
            StartToParkPastTheTutorial();
            Assert.False(DayNightCycles());
            // Kept so the reload can be shown to replace the park object rather than reuse it.
            Park park = ParkManager.currentPark;
            while (Account.Instance.PlayerLevel < 4) Account.Instance.AddXP(10);

            EventSystem.Dispatch(GameStateEvent.ReloadParkRequested);
            FramesToPark();
            Assert.NotSame(park, ParkManager.currentPark);
            Assert.True(DayNightCycles());

            World world = ParkManager.currentParkManager.GetWorld();
            Camera camera = Camera.main;
            // Screen position of tile (31, y). z > 0 means the tile is in front of the camera.
            System.Func<int, Vector3> screen = y => camera.WorldToScreenPoint(world[31, y].Get3DPosition());
            // At most 20 drags of 15 frames each. It stops once tiles 1 and 3 of column 31 are in
            // front of the camera and inside the drag bounds, so the paint drag below hits them.
            for (int i = 0; i < 20 && !(screen(1).z > 0 && screen(1).y > 0 && screen(3).y < 720 && screen(1).x > 0); i++) { Engine.Drag(640, 10, 640, 710); Engine.Frames(15); }
            // Waits up to 300 game seconds for night. The lamps must be painted while it is night.
            for (int i = 0; i < 300 && !ParkManager.currentPark.IsNightTime(); i++) Engine.Seconds(1f);
            Assert.True(Engine.Send("MainHUDView", "UI_TerraformButton", null));
            Engine.Seconds(1f);
            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_PaintPathToggleOn", null));
            // Paints the path from tile 1 to tile 3 of column 31.
            Engine.Drag(screen(1).x, screen(1).y, screen(3).x, screen(3).y);
            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_CancelButton", null));
            Engine.Seconds(1f);
            Assert.True(ParkManager.currentPark.IsNightTime());
            Assert.True(Engine.Find("lightVFX").activeSelf);
            // Waits up to 300 seconds for the day to return and put the lamps out.
            for (int i = 0; i < 300 && ParkManager.currentPark.IsNightTime(); i++) Engine.Seconds(1f);
            Engine.Seconds(10f); // the lamps' lights follow, tile after tile
            Assert.False(ParkManager.currentPark.IsNightTime());
            Assert.Null(Engine.Find("lightVFX"));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The camera pans with one finger, zooms with two fingers moving apart and turns with two fingers
        /// turning; while the terraform tool paints paths it stays still, and moves again once the tool is closed.</summary>
        [Fact]
        public void TouchesPanPinchAndTwistTheCameraUnlessAnEditorLocksIt()
        {
            StartToParkPastTheTutorial();
            Transform target = Engine.Find("CameraTarget").transform;
            ParkCamera camera = Object.FindObjectOfType<ParkCamera>();
            Vector3 position = target.position;
            float zoom = camera.CurrentZoomDistance, yaw = target.eulerAngles.y;
            // The same three gestures run with the tool open and after it is closed, so any
            // difference comes from the lock.
            System.Action gestures = () =>
            {
                // One finger dragged 300 pixels down pans.
                Engine.Drag(640, 200, 640, 500);
                // Two fingers on either side of the centre move apart, which zooms in.
                Engine.Drag(600, 360, 500, 360, 680, 360, 780, 360);
                // Two fingers on opposite sides of the centre circle around it, which turns the
                // camera.
                Engine.Drag(640, 260, 740, 360, 640, 460, 540, 360);
                Engine.Frames(30);
            };

            Assert.True(Engine.Send("MainHUDView", "UI_TerraformButton", null));
            Engine.Seconds(1f);
            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_PaintPathToggleOn", null));
            gestures();
            // Exact equality: while painting, not even a small drift is allowed.
            Assert.Equal(position, target.position);
            Assert.Equal(zoom, camera.CurrentZoomDistance);
            Assert.Equal(yaw, target.eulerAngles.y);

            Assert.True(Engine.Send("TerraformToolSelectionView", "UI_CancelButton", null));
            Engine.Seconds(1f);
            gestures();
            // The downward pan must move the target more than one unit toward lower z.
            Assert.True(target.position.z < position.z - 1f, target.position + " " + position);
            Assert.True(camera.CurrentZoomDistance < zoom, camera.CurrentZoomDistance + " " + zoom);
            Assert.NotEqual(yaw, target.eulerAngles.y);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>Exiting the park goes to the "menu" scene and its main menu; the park opened again from there (as the
        /// splash opens it) has the ride built; its loading backs the saves up, and a later start whose Park.gd is
        /// corrupt takes the park from that backup.</summary>
        [Fact]
        public void ExitingToTheMenuOpeningAgainAndABackupRestoringACorruptPark()
        {
            StartToParkPastTheTutorial();
            string ride = BuildFirstRide();
            System.Func<bool> rideInPark = () => ParkManager.currentPark.GetParkEntitiesAsList().Exists(e => e.parkEntityData.identificationName == ride);

            ParkManager.ExitPark();
            Engine.Frames(5);
            Assert.Equal("menu", SceneManager.GetActiveScene().name);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.MainMenu));
            Assert.Null(Engine.Find("Park"));
            // Stands in for the splash, which opens the park from the menu scene.
            new GameObject("LoadManager").AddComponent<Evrivik.RCTM.Social.LoadManager>();
            // This load also writes the backup, so it must come before Park.gd is corrupted.
            FramesToPark();
            Assert.True(rideInPark());

            string park = Path.Combine(DataFolder, "SaveFolder", "Park.gd");
            using (FileStream file = File.Create(park))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, "{\"parkEntityNames\":[");
            // The next start must fall back to the backup written when the park was opened.
            NewProcess();
            StartToPark();
            Assert.True(rideInPark());
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The HUD's debug button opens the debug settings, and their exit closes them.</summary>
        [Fact]
        public void TheDebugButtonOpensTheDebugSettings()
        {
            StartToPark();
            Assert.True(Engine.Send("MainHUDView", "UI_DebugButton", null));
            Engine.Frames(5);
            Assert.True(ViewManager.Instance.IsActiveView(ViewID.DebugPlayerSettingsView));
            Assert.True(Engine.Send("DebugPlayerSettingsView", "UI_ExitButton", null));
            Engine.Frames(5);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.DebugPlayerSettingsView));
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>In the season the title data names, the park shows its seasonal content (the snow, the decoration,
        /// the ground's seasonal material) from its second session on, until the player turns seasonal effects off.</summary>
        [Fact]
        public void TheSeasonsContentShowsUntilSeasonalEffectsAreTurnedOff()
        {
            WriteXmasTitleData();
            StartToPark();
            Assert.Null(Engine.Find("snowParticle")); // not in a new park's first session
            SkipTutorial();
            BuildFirstRide();
            // A new process begins the park's second session, the first that shows seasonal
            // content.
            NewProcess();
            StartToPark();
            // Fetched before the toggle so the same renderer is checked before and after.
            MeshRenderer ground = Engine.Find("ground").GetComponent<MeshRenderer>();
            Assert.True(Engine.Find("snowParticle").activeSelf);
            Assert.True(Engine.Find("xmasDecoration/target").activeSelf);
            Assert.Equal("groundXmas", ground.sharedMaterial.name);

            // Checked without waiting frames: setting the flag removes the content at once.
            SeasonalManager.Instance.IsSeasonalFXDisabled = true;
            Assert.Null(Engine.Find("snowParticle"));
            Assert.Null(Engine.Find("xmasDecoration/target"));
            Assert.NotEqual("groundXmas", ground.sharedMaterial.name);
            Assert.Empty(Engine.Exceptions);
        }

        /// <summary>The HUD's settings button opens the settings: music and sound turned off and French chosen there show
        /// the HUD in French, shadows turned off lower the quality, and after a restart the settings show them still so;
        /// from the park's second session, in its season, the seasonal toggle takes the season's decorations away for the
        /// session; close returns to the park.</summary>
        [Fact]
        public void TheSettingsMenuTurnsSoundOffChoosesFrenchAndHidesTheSeasonsDecorations()
        {
            // Throws if the toggle is not found, so a missing toggle fails the test.
            System.Func<string, bool> isOn = name => Engine.Find(name).GetComponent<UnityEngine.UI.Toggle>().isOn;
            WriteXmasTitleData();
            StartToParkPastTheTutorial();
            BuildFirstRide();
            // Closes the selection view left by the built ride so the settings button can be
            // reached.
            Assert.True(Engine.Click("ParkEntitySelectionView/cancelButton"));
            Engine.Seconds(1f);
            Assert.True(Engine.Click("settingsButton"));
            Engine.Frames(5);
            Assert.True(isOn("musicToggle") && isOn("soundToggle") && isOn("englishToggle") && isOn("shadowsToggle"));
            Assert.True(Engine.Click("musicToggle"));
            Assert.True(Engine.Click("soundToggle"));
            Assert.True(Engine.Click("frenchToggle"));
            Assert.True(Engine.Click("shadowsToggle"));
            Engine.Frames(5);
            // Turning shadows off alone is expected to drop the quality to Low.
            Assert.Equal(QualitySetting.Low, GraphicsSettings.currentQualitySetting);
            Assert.True(Engine.Click("SETTINGS_MENU/closeButton"));
            Engine.Frames(5);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.SETTINGS_MENU));
            Assert.True(Engine.Click("hudButton"));
            Engine.Frames(5);
            Assert.Equal("Placez 3 objets dans votre parc", Engine.Find("missionNames0").GetComponent<UnityEngine.UI.Text>().text);

            // After the restart, the settings come only from what was saved.
            NewProcess();
            StartToPark();
            Assert.True(Engine.Click("settingsButton"));
            Engine.Frames(5);
            Assert.Equal("Paramètres", Engine.Find("SETTINGS_MENU/titleText").GetComponent<UnityEngine.UI.Text>().text);
            Assert.False(isOn("musicToggle") || isOn("soundToggle") || isOn("englishToggle"));
            // The seasonal toggle starts on in the park's second session, during the season named
            // in the title data.
            Assert.True(isOn("frenchToggle") && isOn("seasonalToggle"));
            Assert.True(Engine.Find("snowParticle").activeSelf);
            Assert.True(Engine.Click("seasonalToggle"));
            Assert.Null(Engine.Find("snowParticle"));
            Assert.Null(Engine.Find("xmasDecoration/target"));
            Assert.True(Engine.Click("SETTINGS_MENU/closeButton"));
            Engine.Frames(5);
            Assert.False(ViewManager.Instance.IsActiveView(ViewID.SETTINGS_MENU));
            Assert.Empty(Engine.Exceptions);
        }
    }
}
