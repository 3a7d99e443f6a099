/*
 * Result of a finished walk, which RandomWalkAction reads to get the distance, the success flag
 * and where the peep stopped.
 */
using System;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class WalkingFinishedEventArgs : EventArgs
    {
        public WalkingFinishedEventArgs()
        {
        }

        /// <summary>
        /// RandomWalkAction divides this by 10 to get the number of blocks walked.
        /// </summary>
        public int Distance
        {
            get;
            set;
        }

        public bool Result
        {
            get;
            set;
        }

        public Vector3 FinalPosition
        {
            get;
            set;
        }
    }
}
