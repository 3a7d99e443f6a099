/*
 * Carries the details of an animation request for an actor: which kind, how long it takes, the
 * path to follow and a cost. RandomWalkAction sends a Show request before a non-virtual peep
 * starts walking.
 */
using System;
using Evrivik.RCTM.Core.AI.Math;

namespace Assets.Scripts.AI.Peeps.Events
{
    public class AnimateEventArgs : EventArgs
    {
        /// <summary>
        /// RandomWalkAction fills in only the type, with Show, and leaves duration, path and cost
        /// at their defaults.
        /// </summary>
        public enum AnimType
        {
            Walk,
            Hide,
            Show,
        }

        public AnimateEventArgs()
        {

        }

        public AnimType type
        {
            get;
            set;
        }

        public float duration
        {
            get;
            set;
        }

        public Vector3[] path
        {
            get;
            set;
        }

        public float cost
        {
            get;
            set;
        }
    }
}
