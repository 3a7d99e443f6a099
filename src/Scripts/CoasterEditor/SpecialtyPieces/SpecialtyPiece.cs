using Dreamteck.Splines;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using System;
using UnityEngine;

/// <summary>
/// Esta clase é responsável por carregar a peça uma vez e manter os dados na memória apenas uma vez e suas instâncias.
/// Esta classe também fornece facilidade para manipular a peça de especialidade, como transladar, rotacionar e escalar
/// </summary>
[Serializable]
public class SpecialtyPiece : IDisposable 
{
    #region Constants
    /// <summary>
    /// Given that we need control points to be able to adjust special pieces in coaster we load this prefab by default
    /// </summary>
    protected const string SpecialInsertNotClickableNodePath = "Coaster/SpecialInsertNotClickableNode";

    /// <summary>
    /// Prefab used as the selection node of the piece
    /// </summary>
    public const string SpecialInsertNode = "Coaster/SpecialInsertNode";
    #endregion
    /// <summary>
    /// Parameters saved by Json. Responsible for saving the points of the loaded peace
    /// </summary>
    public SpecialtyPiecePoints points = null;
    
    /// <summary>
    /// Parent node to which SelectionNode and ControlNodes belongs
    /// </summary>
    private GameObject NodesParent = null;

    /// <summary>
    /// Data that can be serialized, saved and loaded from files
    /// </summary>
    private SpecialtyPieceData data;

    /// <summary>
    /// Root selection Point, it's useful to translate the whole piece and allow more precise rotation
    /// </summary>
    protected GameObject selectionNode;
    
    /// <summary>
    /// Determines if the piece that we loaded must be inverted or not
    /// </summary>
     protected bool inverted = false;
    #region Constructors
    /// <summary>
    /// The data struct already exists as a field, so only non-zero defaults are set. StartIndex
    /// stays -1 until assigned. filename stays null, so LoadPointsFromFile without an argument
    /// loads nothing and still returns true.
    /// </summary>
    public SpecialtyPiece()
    {
        data.scale = 1;
        data.angle = 0;
        data.index = -1;
    }

    /// <summary>
    /// SpecialtyPieceData is a struct, so the caller's copy and this piece's copy change
    /// independently from here on.
    /// </summary>
    public SpecialtyPiece(SpecialtyPieceData data)
    {
        this.data = data;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Exposes the selection node
    /// </summary>
    public GameObject Selector
    {
        get
        {
            return selectionNode;
        }
    }
    #endregion

    #region Get/Set Methods
    /// <summary>
    /// Method that return data from the specialty piece managed by the instance of this class. The reason behind this method 
    /// is because it passes the data by value and preserves the struct from undesired modifications
    /// </summary>
    /// <returns></returns>
	public SpecialtyPieceData GetSpecialtyPieceData()
    {
        return this.data;
    }

    /// <summary>
    /// Sets the Identification name of the speciality piece. We keep this method for now because
    /// pieces built without the enum system from early versions
    /// </summary>
    /// <param name="identificationName"></param>
    public void SetSpecialtyPieceDataIdentificationName(string identificationName)
    {
        data.identificationName = identificationName;
    }

    public int StartIndex
    {
        get
        {
            return data.index;
        }
        set 
        { 
            data.index =value;
        }
    }
    
    /// <summary>
    /// Last spline index covered by the piece. For example, StartIndex 5 with 4 piece points gives
    /// 8. It equals StartIndex when the piece file has no points.
    /// </summary>
    public int EndIndex
    {
        get
        {
            SplinePoint[] points = this.points.GetSplinePoints();
            return data.index + (points == null ? 0 : points.Length - 1);
        }
    }
    #endregion

    #region Load/Unload Methods

    /// <summary>
    /// Loads the points paths, and stores in memory
    /// </summary>
    /// <param name="specialtyPiece"></param>
    /// <returns></returns>
    public bool LoadPointsFromFile(CoasterSpecialInsertData specialtyPiece = null)
    {
        // With an argument, the name and file come from the insert data. Without one, the values
        // already in data are used, as when the piece is rebuilt from a saved array.
        if (specialtyPiece != null)
        {
            data.identificationName = specialtyPiece.identificationName;
            data.filename = specialtyPiece.file;
        }

        // Returns false only when a filename is set and its resource fails to load. With a null
        // filename, points is left as it was and the call counts as success.
        if (data.filename != null)
        {
            if (!SpecialtyPiecePoints.Load(data.filename, ref points))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Creates a copy of the spline points and transforms them according with the piece parameters data
    /// </summary>
    /// <returns></returns>
    public SplinePoint[] GetSplinePoints(bool inverted)
    {
        return points.GetSplinePoints(inverted);
    }

    /// <summary>
    /// Apply the orientation of the piece, and check for constraints when updating nodes position
    /// </summary>
    /// <param name="points"></param>
    /// <param name="offset"></param>
    /// <param name="orientation"></param>
    public SplinePoint[] GetSplinePointsOffsettedToPositionAndOrientation(Vector3 offset, Vector3 orientation, bool inverted, float minHeightAllowed, float maxHeightAllowed)
    {
        //set to zero in order to not avoid any height differences from the spline position we want this piece to be in 
        orientation.y = 0f;
        // data.orientation keeps the flattened vector before normalizing, so it is not necessarily
        // unit length.
        data.orientation = orientation;
        data.offset = offset;

        orientation.Normalize();
        // Turns the piece's local +X axis to point along the horizontal orientation.
        Quaternion rotation = Quaternion.FromToRotation(Vector3.right, orientation);

        // Heights are measured on the unrotated points. Only each point's y plus offset.y matters
        // for the clamp.
        float maxHeightVal = float.MinValue;
        float minHeightVal = float.MaxValue;
        int maxIndex = 0; 
        int minIndex = 0;

        SplinePoint [] points = this.points.GetSplinePoints(inverted);

        if (points == null)
        {
            return null;
        }

        for (int p = 0; p < points.Length; p++)
        {
            if (maxHeightVal < points[p].position.y + offset.y)
            {
                maxHeightVal = points[p].position.y + offset.y;
                maxIndex = p;
            }

            if (minHeightVal > points[p].position.y + offset.y)
            {
                minHeightVal = points[p].position.y + offset.y;
                minIndex = p;
            }
        }

        //set the piece height within the limits allowed
        if (maxHeightVal > maxHeightAllowed)
        {
            offset.y = maxHeightAllowed - points[maxIndex].position.y;
        }
        else if (minHeightVal < minHeightAllowed)
        {
            offset.y = minHeightAllowed - points[minIndex].position.y;
        }
        // Replaces the unclamped offset stored above, so data.offset always holds the offset
        // actually applied.
        data.offset = offset;

        for (int p = 0; p < points.Length; p++)
        {
            Vector3 pos = rotation * points[p].position;
            Vector3 normal = rotation * points[p].normal;
            points[p].position = pos + offset;
            points[p].normal = normal;
        }

        this.data.center += offset;

        return points;
    }
    #endregion

    /// <summary>
    /// Manual rotation is undone and zeroed first, so the selection node matches the orientation
    /// rebuilt from data. Control nodes are detached while the spline points are rewritten.
    /// </summary>
    public void MirrorPiece(SplineComputer curSplineComputer)
    {
        //resetando o manual rotation para permitir que a peça seja espelhada corretamente
        //o manual rotation recebe o valor negativo, pois esta fazendo a rotação reversa, que era aplicada na rotação manual
        selectionNode.transform.Rotate(Vector3.up, -data.manualRotation);
        data.manualRotation = 0f;
        DisconnectControlNodes();//disconnects the control nodes

        SplinePoint[] splinePoints = curSplineComputer.GetPoints();
        SplinePoint[] points = this.points.GetSplinePoints(inverted);
        // Each call toggles the state. Turning it off writes the unmirrored file points back.
        data.isMirrored = !data.isMirrored;
        if (data.isMirrored)
        {
            float cenZ = 0f;
            for (int p = 0, pCount = points.Length; p < pCount; p++)
            {
                cenZ += points[p].position.z;
            }
            // Reflection is about the mean z of the local points. For example, z values 0, 2 and 4
            // have a mean of 2 and become 4, 2 and 0.
            cenZ = cenZ / points.Length;

            // Para todos os pontos da peça, é calculado o espelhamento em “z”
            for (int p = 0, pCount = points.Length; p < pCount; p++)
            {
                SplinePoint pt = points[p];
                pt.position.z = pt.position.z - ((pt.position.z - cenZ) * 2f);
                pt.normal.z = -pt.normal.z;
                points[p] = pt;
            }
        }

        //Aplica o espelhamento ou não obedecendo a orientação da peça
        Vector3 orientation = data.orientation;
        Quaternion rotation = Quaternion.FromToRotation(Vector3.right, orientation);
        Quaternion rotation2 = Quaternion.FromToRotation(Vector3.right, orientation);

        // Piece point p is written to spline index StartIndex + p. The spline must already hold
        // every index up to EndIndex.
        for (int p = 0, pCount = points.Length, index = StartIndex; p < pCount; p++, index++)
        {
            Vector3 pos = rotation * points[p].position;
            Vector3 normal = rotation2 * points[p].normal;
            splinePoints[index].position = pos + data.offset;
            splinePoints[index].normal = normal;
        }

        curSplineComputer.SetPoints(splinePoints);
        // ReconnectControlNodes with true moves the selection node to the handle or the mean, so
        // its position is saved and restored afterwards.
        Vector3 positionBeforeUpdateControls = selectionNode.transform.position;
        ReconnectControlNodes(curSplineComputer, true);
        curSplineComputer.SetPoints(splinePoints);
        selectionNode.transform.position = positionBeforeUpdateControls;
    }

    /// <summary>
    /// Averages the piece's points into data.center. Spline points are used when the whole
    /// StartIndex..EndIndex range is inside the editable part of the array. Otherwise the piece's
    /// own local file points are used, without offset or rotation.
    /// </summary>
    protected void SetPieceCenter(SplinePoint[] points = null)
	{
		data.center = Vector3.zero;
        SplinePoint[] localPoints = points;
		// Equals the number of points in the piece file, because EndIndex is derived from it.
		int pointCount = this.EndIndex - this.StartIndex + 1;
		//Is this piece out of bounds?
		if (localPoints == null || this.StartIndex < CoasterEditor.NonEditableNodesIndex || this.StartIndex >= points.Length || this.EndIndex < CoasterEditor.NonEditableNodesIndex || this.EndIndex >= points.Length)
		{
			localPoints = this.points.GetSplinePoints(inverted);
			for (int p = 0; p < pointCount; p++)
			{
				data.center += localPoints [p].position;
			}

			data.center *= (1.0f / pointCount);
		}
		else
		{
			for (int p = this.StartIndex; p <= this.EndIndex; p++)
			{
				data.center += localPoints [p].position;
			}

			data.center *= (1.0f / pointCount);
		}        
	}

    /// <summary>
    /// The first piece point coloured black marks the handle. With no black point, or a piece
    /// reaching past the end of the spline, the center is returned.
    /// </summary>
    public Vector3 GetPositionOfPointSelectedAsHandle(SplinePoint[] points)
    {
        this.SetPieceCenter(points);

        if (this.EndIndex > (points.Length - 1))
        {
            return this.data.center;
        }

        for (int p = this.StartIndex; p <= this.EndIndex; p++)
        {
            if (points[p].color == Color.black)
            {
                return points[p].position;
            }
        }
        return this.data.center;
    }

    /// <summary>
    /// Creates one hidden, non-clickable node per covered spline point as a child of the selection
    /// node. Each node is linked to spline index p.
    /// </summary>
    protected void GenerateControlNodes(SplineComputer computer)
    {
        //default control nodes
        SplinePoint[] points = computer.GetPoints();
        if (this.EndIndex > (points.Length - 1))
        {
            return;
        }

        if (this.selectionNode == null)
        {
            return;
        }
        //clear controls
        for (int i = 0; i < selectionNode.transform.childCount; i++)
        {
            GameObject.Destroy(selectionNode.transform.GetChild(i));
        }

        for (int p = this.StartIndex; p <= this.EndIndex; p++)
        {
            GameObject controlNode = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(SpecialtyPiece.SpecialInsertNotClickableNodePath));
            controlNode.transform.parent = selectionNode.transform;
            controlNode.transform.position = points[p].position;
            controlNode.GetComponent<Node>().AddConnection(computer, p);
            controlNode.GetComponent<MeshRenderer>().enabled = false;
        }
    }

    /// <summary>
    /// Nodes stay as children and only their links are cleared. ReconnectControlNodes links them
    /// again.
    /// </summary>
    public void DisconnectControlNodes()
    {
        //default control nodes
        if (this.selectionNode == null)
        {
            return;
        }

        for (int i = 0; i < selectionNode.transform.childCount; i++)
        {
            Node node = selectionNode.transform.GetChild(i).GetComponent<Node>();
            node.ClearConnections();
        }
    }

    /// <summary>
    /// Manual rotation is reset even when no selection node exists, so later rotation always starts
    /// from the orientation derived from the spline points.
    /// </summary>
    public void ReconnectControlNodes(SplineComputer computer, bool repositionSelectionNode, bool verifyDesconnection = false)
    {
        if (this.selectionNode != null)
        {
            //resetando o manual rotation para permitir aplicar o manual rotation em cima do update da peça a partir dos splinePoints
            selectionNode.transform.Rotate(Vector3.up, -data.manualRotation);
        }
        data.manualRotation = 0f;

        //default control nodes
        SplinePoint[] points = computer.GetPoints();
        if (this.EndIndex > (points.Length - 1))
        {
            return;
        }

        if (this.selectionNode == null)
        {
            return;
        }

        if (verifyDesconnection)
        {
            for (int i = 0; i < selectionNode.transform.childCount; i++)
            {
                Node node = selectionNode.transform.GetChild(i).GetComponent<Node>();
                node.ClearConnections();
            }
        }

        Vector3[] positions = new Vector3[selectionNode.transform.childCount];

        int indexWhereTheHandPointStood = -1;
        int y = 0;
        // Child y is linked to spline index StartIndex + y. The loop runs over the children, so
        // there must be no more children than spline points from StartIndex onward.
        for (int p = this.StartIndex; y < selectionNode.transform.childCount; p++)
        {
            Node node = selectionNode.transform.GetChild(y).GetComponent<Node>();
            node.transform.position = points[p].position;
            node.AddConnection(computer, p);

            if (points[p].color == Color.black)
            {
                indexWhereTheHandPointStood = y;
            }

            positions[y] = node.transform.position;
            y++;
        }

        if (repositionSelectionNode)
        {
            // The selection node goes to the black handle point if there is one, otherwise to the
            // mean of the child positions.
            if (indexWhereTheHandPointStood >= 0)
            {
                selectionNode.transform.position = positions[indexWhereTheHandPointStood];
            }
            else
            {
                Vector3 sum = Vector3.zero;
                for (int p = 0; p < selectionNode.transform.childCount; p++)
                {
                    sum += positions[p];
                }
                selectionNode.transform.position = sum / selectionNode.transform.childCount;
            }

            //AutoOrient special curve node
            this.data.offset = selectionNode.transform.position;

            //AutoOrient special curve childs nodes
            for (int p = 0; p < selectionNode.transform.childCount; p++)
            {
                Node node = selectionNode.transform.GetChild(p).GetComponent<Node>();
                node.transform.position = positions[p];
            }
        }
    }

    /// <summary>
    /// Connections are cleared before destroying. Unity destroys objects at the end of the frame,
    /// so childCount stays fixed during the loop.
    /// </summary>
    protected void DestroyControlNodes()
    {
        if (this.selectionNode == null)
        {
            return;
        }

        for (int i = 0; i < selectionNode.transform.childCount; i++)
        {
            selectionNode.transform.GetChild(i).gameObject.GetComponent<Node>().ClearConnections();
            GameObject.Destroy(selectionNode.transform.GetChild(i).gameObject);
        }
    }

    public Vector3[] GetPointsPositionsOnEdition()
    {
        // Null when there is no selection node. Otherwise it holds the world positions of the
        // control nodes in child order.
        Vector3[] positions = null;
        if (this.selectionNode != null)
        {
            positions = new Vector3[selectionNode.transform.childCount];
            for (int i = 0; i < selectionNode.transform.childCount; i++)
            {
                positions[i] = selectionNode.transform.GetChild(i).position;
            }
        }

        return positions;
    }

    /// <summary>
    /// Does nothing if a selection node already exists. The node is placed in world space before
    /// parenting, and SetParent with true keeps that world position.
    /// </summary>
    public void GenerateSelectionNode(SplineComputer computer, GameObject parent)
    {
        if (this.selectionNode == null)
        {
            data.manualRotation = 0f;
            this.selectionNode = GameObject.Instantiate<GameObject>(Resources.Load<GameObject>(SpecialInsertNode));
            this.selectionNode.transform.position = this.GetPositionOfPointSelectedAsHandle(computer.GetPoints());
            this.selectionNode.transform.SetParent(parent.transform, true);
            this.GenerateControlNodes(computer);

            // A zero offset is taken to mean it was never computed, so it is derived from the
            // spline endpoints of the piece.
            if (data.offset == Vector3.zero)
            {
                this.GetPieceOffset(computer, StartIndex, EndIndex, computer.GetPoints());
            }
            //AQUI LEMOS SE DEVEMOS INVERTER O ESPECIAL
            this.inverted = CardDatabase.GetSpecialtyPieceData(this.data.identificationName).invertedSpline;
        }
    }

    public void DestroySelectionNode()
    {
        this.DestroyControlNodes();
        GameObject.Destroy(this.selectionNode);
        this.selectionNode = null;
    }

    public void SetPosition(Vector3 newPosition)
    {
        if (this.selectionNode != null)
            this.selectionNode.transform.position = newPosition;
    }

    /// <summary>
    /// The offset is the midpoint of the two spline points. For example, (0,0,0) and (10,4,0) give
    /// (5,2,0). The orientation is the spline tangent there, flipped 180 degrees about Y for
    /// inverted pieces, with y zeroed after the flip.
    /// </summary>
    public void GetPieceOffset(SplineComputer curSplineComp, int indexA, int indexB, SplinePoint[] splinePoints)
    {
        Vector3 pt1 = splinePoints[indexA].position;
        Vector3 pt2 = splinePoints[indexB].position;
        data.offset = (pt1 + pt2) / 2f;

        data.orientation = CoasterTools.ComputeTangentVectorInPosition(curSplineComp, data.offset);

        //Inverte a orientation caso a peça deve ser invertida
        if (CardDatabase.GetSpecialtyPieceData(this.data.identificationName).invertedSpline)
        {
            data.orientation = Quaternion.AngleAxis(180.0f, Vector3.up) * data.orientation;
        }

        data.orientation.y = 0f;
    }

    public void Move(Vector3 distance, SplineComputer computer, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, ref System.Collections.Generic.List<Node> nodes, Action<Node> OnNodeAdded)
    {
        if (this.selectionNode != null)
        {
            //Translada a peça
            this.selectionNode.transform.position += distance;

            //Verifica as peças dos vizinhos, adiciona control points com interpolação no final e no começo da peça caso 
            //os pontos finais estejam deslocados, e um control point da peça especial esteja livre de conexões
            this.VerifySeparationSpecialtyAndNeighbors(computer, supportsManager, pieces, ref nodes, OnNodeAdded);
        }
    }

    /// <summary>
    /// For each side, if the gap to the neighbour exceeds 30, a grid-snapped point is inserted,
    /// keeping the interpolated height. Otherwise, if the neighbour belongs to no other piece and
    /// is closer than 10, it is removed.
    /// </summary>
    private void VerifySeparationSpecialtyAndNeighbors(SplineComputer computer, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, ref System.Collections.Generic.List<Node> nodes, Action<Node> OnNodeAdded)
    {
        GameObject trackContainer = GameObject.Find("Track Control Nodes");

        //Actions to take when the specialty is close to other control points in the left side ->
        //Sfrom the track. The left side will be the bottom
        int leftSideResultIndex = this.StartIndex - 1;
        SplinePoint newPointLeft = new SplinePoint();
        if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, leftSideResultIndex, this.StartIndex, 30, ref newPointLeft, 0.5f, 0.5f))
        {
            //aqui as posições em x e z do novo ponto tem de ser recalculadas para buscar os rails alinhados 
            Vector3 newPosition = CoasterEditor.CoasterGridBlockPosition(newPointLeft.position);
            newPosition.y = newPointLeft.position.y;
            newPointLeft.position = newPosition;

            //insere novo node, alinhado ao grid base, no trilho
            CoasterTools.InsertNode(computer, this.StartIndex, newPointLeft, supportsManager, pieces, trackContainer, ref nodes, OnNodeAdded, true);
        }
        else
        {
            if (CoasterTools.GetSpecialtyPieceContainingIndex(leftSideResultIndex, pieces) == null)
            {
                if (CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, leftSideResultIndex, this.StartIndex, 10))
                {
                    CoasterTools.RemoveNode(computer, leftSideResultIndex, supportsManager, pieces, trackContainer, ref nodes, true);
                }
            }
        }

        //Actions to take when the specialty is close to other control points in the right side ->
        //from the track. the right side will be the upper side
        int rightSideIndex = this.EndIndex + 1;
        SplinePoint newPointRight = new SplinePoint();
        if (CoasterTools.CreateSplinePointIfLargerThanMin(computer, this.EndIndex, rightSideIndex, 30, ref newPointRight, 0.5f, 0.5f))
        {
            //aqui as posições em x e z do novo ponto tem de ser recalculadas para buscar os rails alinhados 
            Vector3 newPosition = CoasterEditor.CoasterGridBlockPosition(newPointRight.position);
            newPosition.y = newPointRight.position.y;
            newPointRight.position = newPosition;

            //insere novo node, alinhado ao grid base, no trilho
            CoasterTools.InsertNode(computer, rightSideIndex, newPointRight, supportsManager, pieces, trackContainer, ref nodes, OnNodeAdded, false);
        }
        else
        {
            if (CoasterTools.GetSpecialtyPieceContainingIndex(rightSideIndex, pieces) == null)
            {
                // The index check never removes the final spline point: EndIndex + 1 must stay
                // below pointCount - 1.
                if (CoasterTools.VerifyIfPointsDistanceIsBelowMin(computer, this.EndIndex, rightSideIndex, 10) && this.EndIndex < (computer.pointCount-2))
                {
                    CoasterTools.RemoveNode(computer, rightSideIndex, supportsManager, pieces, trackContainer, ref nodes, true);
                }
            }
        }
    }

    /// <summary>
    /// manualRotation accumulates in degrees so that MirrorPiece and ReconnectControlNodes can undo
    /// it. For example, Rotate(30) twice stores 60, which is later undone with a turn of -60.
    /// </summary>
    public void Rotate(float angle)
    {
        if (this.selectionNode != null)
        {
            //Gira o objeto
            this.selectionNode.transform.Rotate(Vector3.up, angle);

            /////Gira a orientação da peça
            this.data.orientation = Quaternion.AngleAxis(angle, Vector3.up) * data.orientation;

            //atualizando o rotation salvo
            data.manualRotation += angle;
        }
    }

    public void ShowControlNodes(bool show)
    {
    }

    /// <summary>
    /// Change height of control points of this specialty piece
    /// </summary>
    /// <param name="heightToChange"></param>
    /// <param name="minHeightAllowed"></param>
    /// <param name="maxHeightAllowed"></param>
    /// <returns>Is at max height "1" or the min height "-1". Zero if it can keep changin without entering into limitations (rails min and max heights).</returns>
    public int ChangeHeight(float heightToChange, float minHeightAllowed, float maxHeightAllowed, SplineComputer computer, CoasterSupportsManager supportsManager, SpecialtyPiecesContainer pieces, ref System.Collections.Generic.List<Node> nodes, Action<Node> OnNodeAdded)
    {
        int isAtLimit = 0;
        SplinePoint[] points = computer.GetPoints();
        float max = float.MinValue, min = float.MaxValue;
        for (int i = StartIndex; i <= EndIndex; i++)
        {
            if (points[i].position.y > max) max = points[i].position.y;
            if (points[i].position.y < min) min = points[i].position.y;
        }
        float heightToApply = heightToChange;

        //Verifica se a movimentação se der nessa quantidade, fará com que a peça saia da área permitida
        if (min + heightToChange < minHeightAllowed)
        {
            heightToApply = minHeightAllowed - min;
            isAtLimit = -1;
        }
        else if (max + heightToChange > maxHeightAllowed)
        {
            heightToApply = maxHeightAllowed - max;
            isAtLimit = 1;
        }

        //Translada a peça
        this.Move(new Vector3(0f, heightToApply, 0f), computer, supportsManager, pieces, ref nodes, OnNodeAdded);

        return isAtLimit;
    }

    #region IDisposable

    /// <summary>
    /// Frees all memory and destroys into memory editor of the piece
    /// </summary>
    public void Dispose()
    {
        // Without a selection node, only the control-node cleanup runs, and that returns early
        // too.
        this.DestroyControlNodes();
        if (this.selectionNode != null)
            GameObject.Destroy(this.selectionNode);
    } 

    #endregion

    #region Data Structure
    /// <summary>
    /// Saved with the coaster. manualRotation is in degrees about Y. orientation is kept horizontal
    /// but not normalized.
    /// </summary>
    [Serializable]
    public struct SpecialtyPieceData
    {
        public int index;
        public float scale;
        public float angle;
        /// <summary>
        /// Lets us load the piece coordinates from a json file
        /// </summary>
        public string filename;
        /// <summary>
        /// The identification name give us an easy way to name the special piece
        /// </summary>
        public string identificationName;
        public Vector3 center;
        public bool isMirrored;
        public Vector3 offset;
        public Vector3 orientation;
        public float manualRotation;
    }
    #endregion
}
