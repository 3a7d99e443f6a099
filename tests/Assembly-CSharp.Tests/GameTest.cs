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
            Engine.Reset();
            ResetStatics(typeof(Evrivik.RCTM.Events.EventSystem).Assembly);
            ResetStatics(typeof(StandIn.PluginRunner).Assembly);
        }

        /// <summary>Every static field back to its default, then each type's static initializer run again.</summary>
        protected static void ResetStatics(Assembly assembly)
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
