// Stand-in for Dreamteck Splines (Dreamteck.Splines): a handle connected to spline points; moving it moves those points.
using System.Collections.Generic;
using UnityEngine;

namespace Dreamteck.Splines
{
    public class Node : MonoBehaviour
    {
        readonly List<KeyValuePair<SplineComputer, int>> connections = new List<KeyValuePair<SplineComputer, int>>();
        Vector3 lastPosition;

        public void AddConnection(SplineComputer computer, int pointIndex)
        {
            connections.Add(new KeyValuePair<SplineComputer, int>(computer, pointIndex));
            lastPosition = transform.position;
            computer.MovePoint(pointIndex, lastPosition);
        }

        public void ClearConnections()
        {
            connections.Clear();
        }

        void LateUpdate()
        {
            Vector3 position = transform.position;
            if (position == lastPosition)
            {
                return;
            }
            lastPosition = position;
            foreach (KeyValuePair<SplineComputer, int> connection in connections)
            {
                if (connection.Key != null)
                {
                    // Only the point's position follows the node here; a Dreamteck node can also
                    // pass its rotation and scale on to the connected points.
                    connection.Key.MovePoint(connection.Value, position);
                }
            }
        }
    }
}
