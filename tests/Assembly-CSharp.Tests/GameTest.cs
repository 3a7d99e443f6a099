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
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "rctm-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Directory.CreateDirectory(DataFolder);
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
            public void HandleEvent(IComparable gameEvent, object data) { entered |= Equals(gameEvent, Evrivik.RCTM.GameState.GameStateEvent.ParkEntered); }
        }

        /// <summary>Frames until the park is entered (two minutes of game time at most): from the game's start, or after a reload.</summary>
        protected static void FramesToPark()
        {
            var observer = new ParkEnteredObserver();
            Evrivik.RCTM.Events.EventSystem.Register(observer, typeof(Evrivik.RCTM.GameState.GameStateEvent));
            for (int frame = 0; frame < 30 * 120 && !observer.entered; frame++) Engine.Frame();
            Evrivik.RCTM.Events.EventSystem.Unregister(observer, typeof(Evrivik.RCTM.GameState.GameStateEvent));
            Assert.True(observer.entered);
        }

        /// <summary>The game's start, run until the park is entered.</summary>
        protected static void StartToPark()
        {
            Engine.Start();
            FramesToPark();
        }

        /// <summary>Every static field back to its default, then each type's static initializer run again.</summary>
        static void ResetStatics(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.ContainsGenericParameters) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                if (type.TypeInitializer == null) continue;
                var initializer = new DynamicMethod("reinitialize", null, Type.EmptyTypes, type.Module, true);
                ILGenerator il = initializer.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                initializer.Invoke(null, null);
            }
        }

        public void Dispose()
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
