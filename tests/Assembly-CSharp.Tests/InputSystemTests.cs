/*
 * Checks that the engine's simulated touch and drag reach the game's input system as its tap, drag
 * and touch-ended events: handlers that record each call are subscribed, one tap and one drag are
 * driven, and the records are compared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Assembly_CSharp.Tests
{
    public class InputSystemTests : GameTest
    {
        [Fact]
        public void EngineTapBecomesOnTapAndEngineDragBecomesDragEvents()
        {
            var taps = new List<Vector2>();
            var drags = new List<(Vector2 previous, Vector2 current)>();
            int touchesEnded = 0;
            Action<Vector2> tap = position => taps.Add(position);
            Action<Vector2, Vector2> drag = (previous, current) => drags.Add((previous, current));
            Action ended = () => touchesEnded++;
            InputSystem.onTap += tap;
            InputSystem.onDrag += drag;
            InputSystem.onSingleTouchEnded += ended;
            try
            {
                Engine.Touch(300, 200);
                Assert.Equal(new[] { new Vector2(300, 200) }, taps);
                Assert.Empty(drags);

                // The drag arrives as a chain of steps, adding no tap: the first starts at (100,
                // 100), the last ends at (400, 100), and each starts where the one before ended.
                Engine.Drag(100, 100, 400, 100);
                Assert.Single(taps);
                Assert.True(drags.Count > 1);
                Assert.Equal(new Vector2(100, 100), drags[0].previous);
                Assert.Equal(new Vector2(400, 100), drags[drags.Count - 1].current);
                for (int i = 1; i < drags.Count; i++) Assert.Equal(drags[i - 1].current, drags[i].previous);
                // One ended touch for the tap, one for the drag.
                Assert.Equal(2, touchesEnded);
            }
            finally
            {
                InputSystem.onTap -= tap;
                InputSystem.onDrag -= drag;
                InputSystem.onSingleTouchEnded -= ended;
            }
        }
    }
}
