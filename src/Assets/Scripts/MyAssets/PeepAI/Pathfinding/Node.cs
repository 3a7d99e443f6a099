/*
 * Pathfinding graph: each Node holds a 2D position, an open/blocked status, a GUID and a list of
 * directed Connections, each with a target, a cost and an optional name. Edges are added one way
 * only, so a two-way link needs AddNeighbor on both nodes.
 */
using Evrivik.RCTM.Core.AI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Core.AI
{
    /// <summary>
    /// Directed edge; Dispose clears it, so anyone still holding a removed connection sees a null
    /// target.
    /// </summary>
    public class Connection
    {
        public Node toNode;
        public float cost;
        public string name = string.Empty;

        public Connection(Node node, float cost, string name = "")
        {
            toNode = node;
            this.cost = cost;
            this.name = name;
        }

        public void Dispose()
        {
            toNode = null;
            cost = 0.0f;
            name = string.Empty;
        }
    }

    public abstract class Node
    {
        public enum NodeStatus
        {
            Open = 0,
            Blocked
        };
        protected Vector2 position;
        protected NodeStatus status;
        protected List<Connection> connections = new List<Connection>();
        protected Guid uniqueId;

        public abstract bool IsPositionInThisNode(Vector2 position);

        public Node(Vector2 position)
        {
            uniqueId = System.Guid.NewGuid();
            this.position = position;
            // New nodes start blocked, and IsBlocked returns true until Status is set to Open.
            status = NodeStatus.Blocked;
        }

        /// <summary>
        /// Duplicates are not checked; adding the same neighbour twice creates two connections.
        /// </summary>
        public void AddNeighbor(Node neighbor, float cost, string name = "")
        {
            connections.Add(new Connection(neighbor, cost, name));
        }

        /// <summary>
        /// Matches by UniqueId and removes only the first matching connection.
        /// </summary>
        public bool RemoveConnectionNeighbor(Node neighbor)
        {
            Connection connection = IsNodeInNeighbors(neighbor);
            if (connection != null)
            {
                connection.Dispose();
                connections.Remove(connection);
                return true;
            }
            return false;
        }

        public bool RemoveConnectionByName(string connectionName)
        {
            Connection connection = FindConnectionByName(connectionName);
            if (connection != null)
            {
                connection.Dispose();
                connections.Remove(connection);
                return true;
            }
            return false;
        }

        public System.Guid UniqueId
        {
            get { return uniqueId; }
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller alter this node's connections.
        /// </summary>
        public List<Connection> GetNeighbors()
        {
            return connections;
        }
        public Vector2 Get2DPositon()
        {
            return position;
        }

        /// <summary>
        /// Maps the 2D y onto the 3D z axis at height 0: (3, 7) becomes (3, 0, 7).
        /// </summary>
        public Vector3 Get3DPosition()
        {
            return new Vector3(position.x, 0, position.y);

        }

        /// <summary>
        /// Same mapping with z shifted by -5: (3, 7) gives (3, 0, 2).
        /// </summary>
        public Vector3 GetEntrancePosition()
        {
            return new Vector3(position.x, 0, position.y - 5);

        }

        public NodeStatus Status {
            get { return status; }
            set { status = value; }
        }

        public bool IsBlocked()
        {
            return status == NodeStatus.Blocked;
        }

        public int GetNumberOfNeighbors()
        {
            return connections.Count;
        }

        /// <summary>
        /// Squared distance without a square root, for comparing distances: (0, 0) to (3, 4) gives
        /// 25.
        /// </summary>
        public double GetSqrDistance(Vector2 position)
        {
            return (position.x - this.position.x) * (position.x - this.position.x) + (position.y - this.position.y) * (position.y - this.position.y);
        }

        public Connection IsNodeInNeighbors(Node node)
        {
            return connections.Find(connectionInArray => (node.UniqueId == connectionInArray.toNode.UniqueId));
        }

        public Connection FindConnectionByName(string name)
        {
            // name.Equals throws if name is null; an empty name matches connections added without
            // a name.
            return connections.Find(connectionInArray => name.Equals(connectionInArray.name));
        }

        /// <summary>
        /// Afterwards connections is null, so any later call that uses the list throws.
        /// </summary>
        public void Dispose()
        {
            foreach (Connection connection in connections)
            {
                connection.Dispose();
            }
            connections = null;
        }
    }
}
