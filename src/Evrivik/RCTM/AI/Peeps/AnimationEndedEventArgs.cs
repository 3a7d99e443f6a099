/*
 * Event data that reports where an animation left the actor.
 */
using System;
using Evrivik.RCTM.Core.AI.Math;

namespace Evrivik.RCTM.AI.Peeps
{
    public class AnimationEndedEventArgs : EventArgs
    {
        public Vector3 finalPosition;

        public AnimationEndedEventArgs()
        {

        }

    }
}
