/*
 * Moves one peep between world blocks. It either settles a trip at once (same block, or a virtual
 * trip that only measures straight-line distance) or runs A* as a coroutine. The resulting node
 * path becomes points offset onto the peep's walking lane, and the actor is asked to animate along
 * them. Completion reaches actionEndedCallback as WalkingFinishedEventArgs: directly for instant
 * or failed trips, or through AnimationEnded after a walk. AsynchGoToDestination stores each
 * request in fields and OnAStarFinished reads them back, so a new request overwrites the pending
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.AI.Peeps.Events;
using Copper.Utils;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.Core.AI.Math;
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;


namespace Evrivik.RCTM.AI.Peeps
{
	public class AIController : IDisposable
	{

        /// <summary>
        /// Lane within a path tile; Left and Right shift path points sideways, Center leaves them
        /// on the block centre.
        /// </summary>
        public enum WalkLine
        {
            Left = 0,
            Center,
            Right
        }

		#region Constants

		/// <summary>
		/// With the factor of 10 used in OffsetToWalkingLine, each lane sits 10 / 8 = 1.25 units
		/// from the centre line.
		/// </summary>
		protected const float TileDivision = 8.0f;
        private const float c_Speed = 0.001f;
		#endregion

		#region Members

		Actor parent;
        ///Movement and direction
        Evrivik.RCTM.Core.AI.Math.Vector3 forwardDir;
        /// <summary>
        /// Divides the A* path cost to give the walk animation duration.
        /// </summary>
        private float speed;
        /// <summary>
        /// The walk request most recently sent to the actor; AnimationEnded consumes it and sets it
        /// back to null.
        /// </summary>
        private Assets.Scripts.AI.Peeps.Events.AnimateEventArgs args;
        protected WalkLine walkingLine;
		#region Pathfinding Workers

		/// <summary>
		/// These four fields hold the pending A* request so that OnAStarFinished, which receives
		/// only the path, can finish it; origin is also the reported position on failure.
		/// </summary>
		private WorldBlock origin;
		private WorldBlock destination;
		private ParkEntity destinationEntity;
		private bool isWalkingToEntrance;

		#endregion

		#endregion

		#region Constructor

		public AIController(Actor obj)
		{
			speed = SimulationParameters.GetPeepWalkingSpeed();
			parent = obj;
			// The lane is picked at random once per peep and kept for every walk unless
			// WalkingLine is set.
			walkingLine = (WalkLine)RandomNumberGenerator.Instance.Range(0, 3);
		}
		#endregion

		#region Events

		public event AIControllerActionFinished actionEndedCallback;
		#endregion

		#region Properties

		public WalkLine WalkingLine 
        {
            get{ return walkingLine; }
            set{ walkingLine = value; }
        }
		#endregion

		#region Methods

		/// <summary>
		/// Picks a random pathfinding block and redraws up to four times while it equals the peep's
		/// current block. After five equal draws it still goes there, and GoToDestination then
		/// reports distance 0 at once. A virtual trip reports the truncated 2D distance without
		/// pathfinding: 3.7 becomes 3.
		/// </summary>
		public void SelectRandomDestination(bool isVirtual = false)
		{
            World world = ParkManager.currentParkManager.GetWorld();
			List<WorldBlock> availableSpots = world.GetPathFindingBlocks().Values.ToList();
            int index = RandomNumberGenerator.Instance.Range(0, availableSpots.Count);
			WorldBlock targetDestination = availableSpots[index];
            WorldBlock originBlock = world.GetBlockAtPosition((UnityEngine.Vector3)parent.ActorPosition);
            int tries = 0;
            while(targetDestination == originBlock && tries < 4)
            {
                index = RandomNumberGenerator.Instance.Range(0, availableSpots.Count);
                targetDestination = availableSpots[index];
                tries++;
            }
			if (isVirtual)
			{
                int distance =  (int)(targetDestination.Get2DPositon() - originBlock.Get2DPositon()).magnitude;
                DestinationWalkFinished(true, distance, (Evrivik.RCTM.Core.AI.Math.Vector3)targetDestination.Get3DPosition());
				return;
			}

			GoToDestination(targetDestination, null);
		}

	    /// <summary>
	    /// Returns false without moving when the current block has no walkable neighbour; otherwise
	    /// starts a real walk to it.
	    /// </summary>
	    public bool SendToNeighbourBlock()
	    {
            World world = ParkManager.currentParkManager.GetWorld();
            WorldBlock currentBlock = world.GetBlockAtPosition((UnityEngine.Vector3)parent.ActorPosition);
	        WorldBlock nextBlock = currentBlock.GetFirstWalkableNeighbour();

	        if (nextBlock == null)
	        {
	            return false;
	        }

            GoToDestination(nextBlock, null);
	        return true;
	    }

		/// <summary>
		/// The same-block and virtual cases invoke actionEndedCallback before this method returns.
		/// Only the remaining case starts the A* coroutine and reports later.
		/// </summary>
		public void GoToDestination(WorldBlock destination, ParkEntity destinationEntity, bool isVirtual = false,
			bool isWalkingToEntrance = false)
		{
            World world = ParkManager.currentParkManager.GetWorld();
            WorldBlock origin = world.GetBlockAtPosition((UnityEngine.Vector3)parent.ActorPosition);
			if (origin == destination)
			{
				DestinationWalkFinished(true, 0, (Evrivik.RCTM.Core.AI.Math.Vector3)origin.Get3DPosition());
				return;
			}
			if (isVirtual)
			{
		        int distance = (int)(destination.Get2DPositon() - origin.Get2DPositon()).magnitude;
				DestinationWalkFinished(true, distance, (Evrivik.RCTM.Core.AI.Math.Vector3)destination.Get3DPosition());
				return;
			}
			this.AsynchGoToDestination(origin, destination, destinationEntity, isWalkingToEntrance);
		}

		/// <summary>
		/// Uses a new Pathfinder for each request; the coroutine calls OnAStarFinished once A* has
		/// run.
		/// </summary>
		private void AsynchGoToDestination(WorldBlock origin, WorldBlock destination, ParkEntity destinationEntity,
			bool isWalkingToEntrance)
		{
			Pathfinder calculator = new Pathfinder();
			this.origin = origin;
			this.destination = destination;
			this.destinationEntity = destinationEntity;
			this.isWalkingToEntrance = isWalkingToEntrance;
			CoroutineRunner.RunCoroutine(calculator.AsyncRunAStar(origin, destination,
				this.OnAStarFinished));
		}

		private void OnAStarFinished(bool hasSucceded, List<Node> aStarPathList, float resultCost)
		{
			// A null parent means Dispose ran while A* was in progress, so the result is dropped.
			if (parent == null)
			{
				return;
			}

			// A path with more than one node is walked even when A* reports failure. Otherwise
			// failure is reported at the stored origin with distance 0.
			if (hasSucceded || aStarPathList.Count > 1)
			{
				List<Node> pathList = new List<Node>(aStarPathList);

				UnityEngine.Vector3 targetPosition = UnityEngine.Vector3.zero;

				// A target point is appended after the last node: the spot beside the destination
				// entity, or the destination's entrance position. A zero vector means there is no
				// extra point.
				if (destinationEntity != null)
				{
					((WorldBlock) pathList[pathList.Count - 1]).GetNeighbouringParkEntityPositionForWalking(
						destinationEntity, out targetPosition);
				}
				else if (isWalkingToEntrance)
				{
					targetPosition = destination.GetEntrancePosition();
				}
                    
				// Example: 6 nodes plus a target point give 7 entries, with the target last.
				int pathLength = pathList.Count + ((targetPosition != UnityEngine.Vector3.zero) ? 1 : 0);
				Evrivik.RCTM.Core.AI.Math.Vector3[] getPath = new Evrivik.RCTM.Core.AI.Math.Vector3[pathLength];
				for (var i = 0; i < pathList.Count; i++)
				{
					getPath[i] = (Evrivik.RCTM.Core.AI.Math.Vector3)pathList[i].Get3DPosition();
				}
				if (targetPosition != UnityEngine.Vector3.zero)
				{
					getPath[pathLength - 1] = (Evrivik.RCTM.Core.AI.Math.Vector3)targetPosition;
				}

			    getPath = GetWalkingLinePoints(getPath);

			    args = new Assets.Scripts.AI.Peeps.Events.AnimateEventArgs();
				// Example: a cost of 12 at speed 4 gives a duration of 3.
				args.duration = resultCost/speed;
				args.path = getPath;
				args.type = Assets.Scripts.AI.Peeps.Events.AnimateEventArgs.AnimType.Walk;
				args.cost = resultCost;

				this.parent.Animate(args);
			}
			else
			{
			    DestinationWalkFinished(hasSucceded, 0, (Evrivik.RCTM.Core.AI.Math.Vector3)origin.Get3DPosition());
			}
		}

        protected void DestinationWalkFinished(bool result, int distance, Evrivik.RCTM.Core.AI.Math.Vector3 finalPosition)
		{
			// Reporting is skipped when nobody subscribes to actionEndedCallback.
			if (this.actionEndedCallback != null)
			{
                WalkingFinishedEventArgs eventArgs = new WalkingFinishedEventArgs();
				eventArgs.Distance = distance;
			    eventArgs.Result = result;
                eventArgs.FinalPosition = (UnityEngine.Vector3)finalPosition;
				this.actionEndedCallback(eventArgs);
			}
		}

		/// <summary>
		/// Only Walk animations report here. The distance is the A* cost truncated to int, and the
		/// final position is the last lane-offset path point. Clearing args keeps a repeated call
		/// from reporting twice.
		/// </summary>
		public void AnimationEnded()
		{
            if(args !=null)
            switch(args.type)
            {
                case Assets.Scripts.AI.Peeps.Events.AnimateEventArgs.AnimType.Walk:
                    DestinationWalkFinished(true, (int)args.cost, args.path[args.path.Length-1]);
                    args = null;
                break;
            }
		}

		/// <summary>
		/// Copies each point and moves it onto the peep's lane. The last point uses its incoming
		/// segment and the other points use their outgoing one. At a turn, where one segment has
		/// zero x change and the other does not, the point is also shifted along the incoming
		/// segment, so both axes get an offset. A path of zero or one point is returned unchanged.
		/// </summary>
		private Evrivik.RCTM.Core.AI.Math.Vector3[] GetWalkingLinePoints(Evrivik.RCTM.Core.AI.Math.Vector3[] originalPath)
		{
			if (originalPath.Length <= 1)
			{
				return originalPath;
			}

			Evrivik.RCTM.Core.AI.Math.Vector3[] linePath = new Evrivik.RCTM.Core.AI.Math.Vector3[originalPath.Length];
			for (int i = 0; i < originalPath.Length; i++)
			{
				linePath[i] = new Evrivik.RCTM.Core.AI.Math.Vector3(originalPath[i]);
				if (i == originalPath.Length - 1)
				{
					OffsetToWalkingLine(linePath, i, originalPath[i] - originalPath[i - 1]);
				}
				else
				{
					OffsetToWalkingLine(linePath, i, originalPath[i + 1] - originalPath[i]);
					if (i != 0 && ((originalPath[i + 1] - originalPath[i]).x == 0f) != ((originalPath[i] - originalPath[i - 1]).x == 0f))
					{
						OffsetToWalkingLine(linePath, i, originalPath[i] - originalPath[i - 1]);
					}
				}
			}

			return linePath;
		}

		/// <summary>
		/// Shifts the point sideways from the travel direction by 1.25 units; only axis-aligned
		/// directions move it, and Center never does. Example: travel (0,0,1) on Left gives x -=
		/// 1.25, and travel (1,0,0) on Left gives z += 1.25.
		/// </summary>
		private void OffsetToWalkingLine(Evrivik.RCTM.Core.AI.Math.Vector3[] path, int index,
			Evrivik.RCTM.Core.AI.Math.Vector3 direction)
		{
			direction.Normalize();
			if (direction.x == 0f)
			{
				switch (walkingLine)
				{
					case WalkLine.Left:
						path[index].x -= direction.z * 10f / TileDivision;
						break;
					case WalkLine.Right:
						path[index].x += direction.z * 10f / TileDivision;
						break;
				}
			}
			else if (direction.z == 0f)
			{
				switch (walkingLine)
				{
					case WalkLine.Left:
						path[index].z += direction.x * 10f / TileDivision;
						break;
					case WalkLine.Right:
						path[index].z -= direction.x * 10f / TileDivision;
						break;
				}
			}
		}
        #endregion


        /// <summary>
        /// Clears parent so that a late A* result is ignored, and drops any pending walk request.
        /// </summary>
        public void Dispose()
        {
            parent = null;
            args = null;
        }
    }
}
