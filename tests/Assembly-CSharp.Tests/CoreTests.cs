/*
 * Checks two core utilities: the event system delivers to an observer only events of the types it
 * registered, in order, including one dispatched from inside a handler; and save strings
 * round-trip through compression while plain text passes through decompression unchanged.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using Xunit;

namespace Assembly_CSharp.Tests
{
    public class CoreTests : GameTest
    {
        /// <summary>
        /// Records each event, then runs the optional callback, letting a test dispatch from inside
        /// a handler.
        /// </summary>
        class Recorder : IEventObserver
        {
            public readonly List<IComparable> Received = new List<IComparable>();
            public Action<IComparable> OnEvent;

            public void HandleEvent(IComparable gameEvent, object data)
            {
                Received.Add(gameEvent);
                OnEvent?.Invoke(gameEvent);
            }
        }

        [Fact]
        public void EventSystemDeliversEventsOfTheRegisteredTypesInOrder()
        {
            var recorder = new Recorder();
            recorder.OnEvent = e =>
            {
                if (Equals(e, ParkEditorEvent.ConfirmButtonPressed)) EventSystem.Dispatch(ParkEditorEvent.ParkChanged);
            };
            EventSystem.Register(recorder, new[] { typeof(ParkEditorEvent) });
            try
            {
                EventSystem.Dispatch(UIEvent.BuildButtonPressed);
                EventSystem.Dispatch(ParkEditorEvent.ConfirmButtonPressed);
                // After this, CancelButtonPressed must not arrive; UIEvent never does, as only
                // ParkEditorEvent was registered.
                EventSystem.Unregister(recorder, new[] { typeof(ParkEditorEvent) });
                EventSystem.Dispatch(ParkEditorEvent.CancelButtonPressed);
            }
            finally
            {
                // Runs even if a dispatch throws, so the static event system keeps no registration
                // for later tests.
                EventSystem.UnregisterFromAll(recorder);
            }
            Assert.Equal(new IComparable[] { ParkEditorEvent.ConfirmButtonPressed, ParkEditorEvent.ParkChanged }, recorder.Received);
        }

        [Fact]
        public void SaveStringSurvivesCompressionAndPlainTextPassesThrough()
        {
            // 5000 repeated characters make the string compressible enough for the length check.
            string save = "{\"coins\":1200,\"park\":\"" + new string('x', 5000) + "\"}";
            string compressed = SaveFileUtils.CompressSaveFileString(save);
            Assert.True(compressed.Length < save.Length);
            Assert.Equal(save, SaveFileUtils.DecompressSaveFileString(compressed));
            Assert.Equal("not compressed", SaveFileUtils.DecompressSaveFileString("not compressed"));
        }
    }
}
