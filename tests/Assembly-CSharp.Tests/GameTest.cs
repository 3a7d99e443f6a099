using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Assembly_CSharp.Tests
{
    /// <summary>Each test gets a fresh engine, the game's and the SDKs' static state as a new process has it, and a fresh
    /// temporary data folder.</summary>
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// One folder per test instance, named from a new GUID.
        /// </summary>
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "rctm-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Directory.CreateDirectory(DataFolder);
            // Set before NewProcess, so anything reading it from then on sees this test's folder.
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataFolder);
            NewProcess();
        }

        /// <summary>What a new process has: a fresh engine, and the game's and the SDKs' static state.</summary>
        protected static void NewProcess()
        {
            Engine.Reset();
            ResetStatics(typeof(Evrivik.RCTM.Events.EventSystem).Assembly);
            ResetStatics(typeof(StandIn.PluginRunner).Assembly);
        }

        class ParkEnteredObserver : Evrivik.RCTM.Events.IEventObserver
        {
            public bool entered;
            /// <summary>
            /// Once ParkEntered is seen, the |= keeps entered true.
            /// </summary>
            public void HandleEvent(IComparable gameEvent, object data) { entered |= Equals(gameEvent, Evrivik.RCTM.GameState.GameStateEvent.ParkEntered); }
        }

        /// <summary>Frames until the park is entered (two minutes of game time at most): from the game's start, or after a reload.</summary>
        protected static void FramesToPark()
        {
            var observer = new ParkEnteredObserver();
            Evrivik.RCTM.Events.EventSystem.Register(observer, typeof(Evrivik.RCTM.GameState.GameStateEvent));
            // At most 3600 frames, ending as soon as the park is entered.
            for (int frame = 0; frame < 30 * 120 && !observer.entered; frame++) Engine.Frame();
            // Unregistered so the observer does not keep receiving events after this method.
            Evrivik.RCTM.Events.EventSystem.Unregister(observer, typeof(Evrivik.RCTM.GameState.GameStateEvent));
            Assert.True(observer.entered);
        }

        /// <summary>The game's start, run until the park is entered.</summary>
        protected static void StartToPark()
        {
            Engine.Start();
            FramesToPark();
        }

        /// <summary>The player skips the tutorial and closes its card pack, as stubs/Player/example.txt does.</summary>
        protected static void SkipTutorial()
        {
            // These Sends are not asserted, unlike those in SkipAndCloseTheCardOpening.
            Engine.Send("Tutorial", "UI_Skip", null);
            Engine.Seconds(2f);
            Engine.Send("CardOpening(Clone)", "UI_Skip", null);
            Engine.Seconds(2f);
            Engine.Send("CardOpening(Clone)", "UI_Close", null);
            Engine.Seconds(2f);
        }

        /// <summary>From the game's start to the park, the tutorial skipped and its pack closed, as a player begins.</summary>
        protected static void StartToParkPastTheTutorial()
        {
            StartToPark();
            SkipTutorial();
        }

        /// <summary>The card opening of a pack handed over: a tap reveals a card, the rest skipped, then closed.</summary>
        protected static void SkipAndCloseTheCardOpening()
        {
            Engine.Seconds(3f);
            Engine.Touch(640, 360);
            Engine.Seconds(2f);
            Assert.True(Engine.Send("CardOpening(Clone)", "UI_Skip", null));
            Engine.Seconds(1f);
            Assert.True(Engine.Send("CardOpening(Clone)", "UI_Close", null));
            Engine.Seconds(1f);
        }

        /// <summary>The camera, which starts over the map's centre, panned down to the entrance (the entrance row low on the
        /// screen), as stubs/Player/example.txt does.</summary>
        protected static void PanToEntrance()
        {
            // Eight drags from the top of the screen to the bottom, with fifteen frames after
            // each.
            for (int i = 0; i < 8; i++) { Engine.Drag(640, 10, 640, 710); Engine.Frames(15); }
        }

        /// <summary>The camera panned to the entrance; the build menu's card tapped (it stands at the screen's centre, on the
        /// entrance row), dragged one row in beside the entrance path and its confirm button tapped, as
        /// stubs/Player/example.txt does.</summary>
        protected static void BuildBesideTheEntrance(string card)
        {
            PanToEntrance();
            Engine.Send("MainHUDView", "UI_BuildButton", null);
            Engine.Seconds(1f);
            Assert.True(Engine.Send("peDataListElementPrefab_" + card, "UI_OnClick", null));
            Engine.Frames(5);
            // Fixed screen coordinates that hold only after PanToEntrance.
            Engine.Drag(939, 571, 863, 676);
            Assert.True(Engine.Click("confirmButton"));
            Engine.Seconds(2f);
        }

        /// <summary>Builds the build menu's first card (a ride) beside the entrance, which saves the park; its name.</summary>
        protected static string BuildFirstRide()
        {
            string ride = Evrivik.RCTM.Database.CardDatabase.RideDatabase[0].identificationName;
            BuildBesideTheEntrance(ride);
            return ride;
        }

        /// <summary>The player opens the shop and closes it: the game is back in its normal state, and the weekly
        /// challenge's announcement shows; the player closes it.</summary>
        protected static void VisitTheShop()
        {
            Assert.True(Engine.Send("MainHUDView", "UI_OpenShop", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("ShopView", "CloseUi", null));
            Engine.Seconds(1);
            Assert.True(Engine.Send("AnnouncementView", "UI_CloseButton", null));
            Engine.Seconds(1);
        }

        /// <summary>Taps the card of that id in a card list: the coaster builder's card selection view, or the view named.</summary>
        protected static void Pick(string id, string view = "SpecialInsertSelectionView")
        {
            Engine.Frames(2);
            Evrivik.RCTM.Views.ParkEntityDataButton card = Array.Find(Engine.Find(view).GetComponentsInChildren<Evrivik.RCTM.Views.ParkEntityDataButton>(),
                b => b.entity != null && b.entity.identificationName == id);
            card.UI_OnClick();
            Engine.Frames(5);
        }

        /// <summary>Frames until the condition holds (thirty seconds of game time at most).</summary>
        protected static void FramesUntil(Func<bool> condition)
        {
            for (int i = 0; i < 30 * 30 && !condition(); i++) Engine.Frame();
            // Checked again after the loop, so running out of frames fails the test.
            Assert.True(condition());
        }

        /// <summary>Every static field back to its default, then each type's static initializer run again.</summary>
        static void ResetStatics(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                // Open generic types are skipped: their fields cannot be set and their initializer
                // cannot be called.
                if (type.ContainsGenericParameters) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                if (type.TypeInitializer == null) continue;
                // The static constructor is called through emitted IL, in a DynamicMethod placed
                // in the type's module with visibility checks skipped.
                var initializer = new DynamicMethod("reinitialize", null, Type.EmptyTypes, type.Module, true);
                ILGenerator il = initializer.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                initializer.Invoke(null, null);
            }
        }

        /// <summary>
        /// xUnit calls this after each test.
        /// </summary>
        public void Dispose()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            // An IOException while deleting is ignored; any other exception still fails the test.
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
