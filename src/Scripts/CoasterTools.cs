using System;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;

/// <summary>
/// The coaster builder's track arithmetic: directions and banking along the spline, and adding or removing a
/// control point while keeping the control nodes, the specialty pieces and the support posts on their points.
/// </summary>
public static class CoasterTools
{
    private const string CONTROL_NODE_NAME = "Node_";

    /// <summary>
    /// The direction of the track where it passes closest to position.
    /// </summary>
    public static Vector3 ComputeTangentVectorInPosition(SplineComputer computer, Vector3 position)
    {
        double percent = computer.Project(position, 4);
        return computer.Evaluate(percent).direction.normalized;
    }

    /// <summary>
    /// The banking of a track point in degrees: how far its normal leans from the vertical, around the track's direction.
    /// </summary>
    public static float ComputeAngleOfPoint(Vector3 normal, Vector3 forward)
    {
        // Both vectors are flattened onto the plane across the track direction, so only the lean
        // around that direction counts. The sign follows the axis, giving -180 to 180. Example:
        // forward (0,0,1) and normal (1,1,0) give -45.
        Vector3 axis = forward.normalized;
        Vector3 flatUp = Vector3.up - Vector3.Project(Vector3.up, axis);
        Vector3 flatNormal = normal - Vector3.Project(normal, axis);
        // When the track runs near vertical, the flattened up vector vanishes and no angle is
        // defined, so 0 is returned.
        if (flatUp.sqrMagnitude < 0.0001f || flatNormal.sqrMagnitude < 0.0001f)
        {
            return 0f;
        }
        return Vector3.SignedAngle(flatUp, flatNormal, axis);
    }

    /// <summary>
    /// When the points indexA and indexB are further apart than minDistance, makes newPoint between them
    /// (positionRatio of the way for its position, normalRatio for its normal and size) and answers true.
    /// </summary>
    public static bool CreateSplinePointIfLargerThanMin(SplineComputer computer, int indexA, int indexB, float minDistance, ref SplinePoint newPoint, float positionRatio, float normalRatio)
    {
        if (indexA < 0 || indexB < 0 || indexA >= computer.pointCount || indexB >= computer.pointCount)
        {
            return false;
        }
        SplinePoint a = computer.GetPoint(indexA);
        SplinePoint b = computer.GetPoint(indexB);
        // At exactly minDistance no point is made, and newPoint keeps whatever the caller passed
        // in.
        if (Vector3.Distance(a.position, b.position) <= minDistance)
        {
            return false;
        }

        // Starts from a copy of point a, so any field not set below keeps a's value.
        newPoint = a;
        newPoint.position = Vector3.Lerp(a.position, b.position, positionRatio);
        // The handles sit a sixth of AB before and after the new point, along AB, so the segment
        // stays straight. Example: A (0,0,0), B (6,0,0) and positionRatio 0.5 give position
        // (3,0,0) with tangents (2,0,0) and (4,0,0).
        Vector3 direction = (b.position - a.position) / 3f;
        newPoint.tangent = newPoint.position - direction * 0.5f;
        newPoint.tangent2 = newPoint.position + direction * 0.5f;
        newPoint.normal = Vector3.Lerp(a.normal, b.normal, normalRatio).normalized;
        newPoint.size = Mathf.Lerp(a.size, b.size, normalRatio);
        newPoint.color = Color.white;
        return true;
    }

    public static bool VerifyIfPointsDistanceIsBelowMin(SplineComputer computer, int indexA, int indexB, float minDistance)
    {
        // Strictly below: at exactly minDistance, both this and CreateSplinePointIfLargerThanMin
        // answer false. Out-of-range indexes also answer false.
        if (indexA < 0 || indexB < 0 || indexA >= computer.pointCount || indexB >= computer.pointCount)
        {
            return false;
        }
        return Vector3.Distance(computer.GetPoint(indexA).position, computer.GetPoint(indexB).position) < minDistance;
    }

    /// <summary>
    /// StartIndex and EndIndex are both inclusive, and the first piece in list order that contains
    /// index is returned. Null pieces means no piece.
    /// </summary>
    public static SpecialtyPiece GetSpecialtyPieceContainingIndex(int index, SpecialtyPiecesContainer pieces)
    {
        if (pieces == null)
        {
            return null;
        }
        List<SpecialtyPiece> pieceList = pieces.Pieces;
        for (int i = 0; i < pieceList.Count; i++)
        {
            if (index >= pieceList[i].StartIndex && index <= pieceList[i].EndIndex)
            {
                return pieceList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The spline point a control node moves.
    /// </summary>
    public static bool GetPointIndexFromNode(Node node, out int pointIndex)
    {
        pointIndex = -1;
        if (node == null)
        {
            return false;
        }
        CoasterSuperNode superNode = node.GetComponent<CoasterSuperNode>();
        if (superNode == null)
        {
            return false;
        }
        pointIndex = superNode.pointIndex;
        return true;
    }

    /// <summary>
    /// Makes the control node (a Dreamteck Node with its CoasterSuperNode) for the spline point pointIndex.
    /// </summary>
    public static Node CreateControlNode(SplineComputer computer, int pointIndex, GameObject trackContainer)
    {
        // The name carries the point index, and ShiftNodes keeps it in step.
        GameObject nodeObject = new GameObject(CONTROL_NODE_NAME + pointIndex);
        if (trackContainer != null)
        {
            nodeObject.transform.SetParent(trackContainer.transform, false);
        }
        // Set after parenting, as a world position, so the container's transform does not offset
        // the node.
        nodeObject.transform.position = computer.GetPoint(pointIndex).position;
        CoasterSuperNode superNode = nodeObject.AddComponent<CoasterSuperNode>();
        superNode.pointIndex = pointIndex;
        Node node = nodeObject.AddComponent<Node>();
        node.AddConnection(computer, pointIndex);
        return node;
    }

    /// <summary>
    /// Puts the nodes on the points after a point was inserted (places = 1) or removed (places = -1) at index.
    /// </summary>
    private static void ShiftNodes(SplineComputer computer, List<Node> nodes, int index, int places)
    {
        // Nodes at or after index move by places. Nodes before it, or without a CoasterSuperNode,
        // are left alone. The connection is rebuilt because it is tied to the point index.
        for (int i = 0; i < nodes.Count; i++)
        {
            CoasterSuperNode superNode = nodes[i].GetComponent<CoasterSuperNode>();
            if (superNode == null || superNode.pointIndex < index)
            {
                continue;
            }
            superNode.pointIndex += places;
            nodes[i].gameObject.name = CONTROL_NODE_NAME + superNode.pointIndex;
            nodes[i].ClearConnections();
            nodes[i].AddConnection(computer, superNode.pointIndex);
        }
    }

    /// <summary>
    /// Inserts point at index with its control node and support post. shiftPieceAtIndex: a specialty piece starting
    /// at index moves up with the points after it (the point goes in before the piece).
    /// </summary>
    public static void InsertNode(SplineComputer computer, int index, SplinePoint point, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, GameObject trackContainer, ref List<Node> nodes, Action<Node> OnNodeAdded, bool shiftPieceAtIndex)
    {
        SplinePoint[] points = computer.GetPoints();
        // An index equal to the point count appends at the end. Anything outside 0 to count is
        // clamped.
        index = Mathf.Clamp(index, 0, points.Length);
        SplinePoint[] newPoints = new SplinePoint[points.Length + 1];
        // j advances only on old points, so each old point is copied once and the new point lands
        // at index.
        for (int i = 0, j = 0; i < newPoints.Length; i++)
        {
            newPoints[i] = i == index ? point : points[j++];
        }

        if (pieces != null)
        {
            // Piece control nodes are detached before the point array changes. They are reattached
            // only after the piece indexes are updated.
            pieces.DisconnectControlNodes();
        }
        computer.SetPoints(newPoints);

        if (nodes == null)
        {
            nodes = new List<Node>();
        }
        // Runs after SetPoints, so a node moved to the last index connects to a point that exists.
        ShiftNodes(computer, nodes, index, 1);

        if (pieces != null)
        {
            // With shiftPieceAtIndex the threshold drops by one, so a piece that starts at index
            // moves up too.
            pieces.UpdateIndexes(shiftPieceAtIndex ? index - 1 : index, 1);
            pieces.ReconnectControlNodes(computer, false);
        }

        if (supportsManager != null)
        {
            // Where no post can stand, no post is added, but the point indexes of the later posts
            // still move up.
            if (supportsManager.CanPlacePost(point.position))
            {
                supportsManager.InsertPost(computer, index, point);
            }
            else
            {
                supportsManager.MovePostIndexesFromIndex(index);
            }
        }

        // A point inside a specialty piece gets no control node of its own. The new node is
        // appended to nodes, so list order is not point order.
        if (GetSpecialtyPieceContainingIndex(index, pieces) == null)
        {
            Node node = CreateControlNode(computer, index, trackContainer);
            nodes.Add(node);
            if (OnNodeAdded != null)
            {
                OnNodeAdded(node);
            }
        }
    }

    /// <summary>
    /// Removes the point at index, its control node and its support post; removeNodeObject: destroy the node's object too.
    /// </summary>
    public static void RemoveNode(SplineComputer computer, int index, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, GameObject trackContainer, ref List<Node> nodes, bool removeNodeObject)
    {
        SplinePoint[] points = computer.GetPoints();
        // An out-of-range index changes nothing.
        if (index < 0 || index >= points.Length)
        {
            return;
        }

        if (nodes != null)
        {
            // Runs backwards so that RemoveAt does not skip the next entry. With removeNodeObject
            // false, the node's object survives, unconnected and outside the list.
            for (int i = nodes.Count - 1; i >= 0; i--)
            {
                CoasterSuperNode superNode = nodes[i].GetComponent<CoasterSuperNode>();
                if (superNode != null && superNode.pointIndex == index)
                {
                    nodes[i].ClearConnections();
                    if (removeNodeObject)
                    {
                        UnityEngine.Object.Destroy(nodes[i].gameObject);
                    }
                    nodes.RemoveAt(i);
                }
            }
        }

        SplinePoint[] newPoints = new SplinePoint[points.Length - 1];
        for (int i = 0, j = 0; i < points.Length; i++)
        {
            if (i != index)
            {
                newPoints[j++] = points[i];
            }
        }

        if (pieces != null)
        {
            pieces.DisconnectControlNodes();
        }
        computer.SetPoints(newPoints);

        if (nodes != null)
        {
            // The removed point's node is already gone, so only nodes from index + 1 move down
            // one.
            ShiftNodes(computer, nodes, index + 1, -1);
        }

        if (pieces != null)
        {
            pieces.UpdateIndexes(index, -1);
            pieces.ReconnectControlNodes(computer, false);
        }

        if (supportsManager != null)
        {
            // A post on the removed point is removed and the rest reindexed. Otherwise only the
            // later posts move down one.
            if (supportsManager.FindPostByPointIndex(index) != null)
            {
                supportsManager.RemovePostAndReIndex(index);
            }
            else
            {
                supportsManager.MovePostIndexesFromIndex(index + 1, -1);
            }
        }
    }
}
