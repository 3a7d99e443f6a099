/*
 * Node on a rectangular grid that stores its cell size and grid index, tests whether a point lies
 * in its cell, and looks up neighbours by connection name.
 */
using Evrivik.RCTM.Core.AI;
using System;
using UnityEngine;


namespace Evrivik.RCTM.Core.AI
{
	public abstract class GridNode : Node
	{
        public Vector2 dimensions;
        public Vector2 index;
		
		public GridNode(Vector2 position, Vector2 dimension, Vector2 index) : base(position)
		{
            dimensions = dimension;
			this.index = index;
		}

        /// <summary>
        /// Edges are inclusive: a node at (10, 10) with dimensions (4, 4) covers 8..12 on both
        /// axes, so a point on a shared border belongs to both neighbouring cells.
        /// </summary>
        public override bool IsPositionInThisNode(Vector2 position)
        {
            if (System.Math.Abs(this.position.x - position.x) <= dimensions.x / 2.0f && System.Math.Abs(this.position.y - position.y) <= dimensions.y / 2.0f)
            {
                return true;
            }
            return false;
        }

        public void GetIndex(out Vector2 index)
		{
			index = this.index;
		}

        /// <summary>
        /// Returns the target of the first connection with that name, or null; the cast throws if
        /// that target is not a GridNode.
        /// </summary>
        protected GridNode GetNeighborAtConnection(string name)
        {
            Connection found = connections.Find(connection => connection.name.CompareTo(name) == 0);
            if (found != null)
            {
                return (GridNode)found.toNode;
            }
            return null;
        }
	}
}
