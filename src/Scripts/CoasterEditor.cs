/*
 * Edits and loads roller coaster tracks held as Dreamteck splines on a coaster park entity.
 * EnterCoasterBuilderMode fills the shared state (entity, CoasterBrick, spline, specialty pieces,
 * supports), builds control nodes, block meshes and node widgets, and hooks the input callbacks
 * and CoasterBuildingEvent. Taps, drags and events then select, move, bank, add or remove nodes
 * and inserts, and each track edit ends in OnTrackChanged. RunTest measures the closed layout, and
 * FinishBuilding unhooks everything, opens or closes the coaster and requests a save. Outside the
 * builder, the static LoadCoasterTrack rebuilds saved tracks, and LoadCoasterTracks calls it for
 * each coaster, one per frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;

/// <summary>
/// The coaster builder. ParkEditor enters it with a BYO coaster (new or built) and CoasterBuildingView drives it with
/// CoasterBuildingEvent: the track is a Dreamteck spline whose first NonEditableNodesIndex points are the station;
/// every later point has a control node to select, move, raise, bank or remove; a tap past the last node adds one and
/// a node put back near the station closes the circuit. Special inserts (spline files) go in after the selected node,
/// the train and the station take modifiers, and a test run sweeps the closed track with the train to read its
/// excitement, intensity and nausea. It also loads the tracks of the park's coasters.
/// </summary>
public class CoasterEditor : IEventObserver
{
    /// <summary>
    /// Spline points 0 and 1 are the station. Index 2 is the first editable point, so every node,
    /// block and post loop starts here, and a fresh track has exactly three points.
    /// </summary>
    public const int NonEditableNodesIndex = 2;
    /// <summary>
    /// Resources folder prefix of the train prefabs; the train id from the brick is appended to it
    /// in SetUpTrain.
    /// </summary>
    public const string CoasterResourcesFolder = "Coaster/";

    /// <summary>
    /// Resource names of the track per coaster type, picked by GetTrackResourceName.
    /// </summary>
    public const string WoodenTrack = "Track_Wooden";
    public const string MetallicTrack = "Track_Metallic";
    public const string HyperTrack = "Track_Hyper";
    public const string WingedTrack = "Track_Winged";
    public const string InvertedTrack = "Track_Inverted";
    public const string DiveTrack = "Track_Dive";
    public const string AcceleratorTrack = "Track_Accelerator";
    public const string DefaultTrack = "Track_Default";
    public const string MetallicTrack_Valentines = "Track_Metallic_Valentines";
    public const string WoodenTrack_Christmas = "Track_Wooden_Christmas";

    /// <summary>
    /// Name of the object that parents the control nodes; CreateControlNodes makes it and
    /// DestroyControlNodes destroys it.
    /// </summary>
    public const string TrackContainerName = "Track Control Nodes";
    private const string TRACK_OBJECT_NAME = "Track";
    private const string BLOCK_MESHES_NAME = "Block Meshes";
    private const string TRAIN_OBJECT_NAME = "Train";
    private const string SUPPORTS_OBJECT_NAME = "Supports";
    /// <summary>
    /// Resources path of the prefab with the height and twist widgets that follow the selected
    /// node.
    /// </summary>
    private const string NODE_WIDGETS_PATH = "Coaster/CoasterNodeWidgets";
    /// <summary>
    /// Seasonal names compared with the seasonal argument of GetTrackResourceName.
    /// </summary>
    private const string SEASONAL_VALENTINES = "Valentines";
    private const string SEASONAL_CHRISTMAS = "Christmas";

    /// <summary>
    /// Side of one coaster grid cell. The cast keeps the division in floats, so a park tile cut
    /// into several cells gives fractional cells rather than a truncated integer.
    /// </summary>
    private const float CoasterTileSize = (float)ParkConstants.PARK_TILE_SIZE / ParkConstants.COASTER_TILE_SUBDIVISION;
    /// <summary>
    /// The station points lie one park tile apart.
    /// </summary>
    private const float STATION_POINT_SPACING = ParkConstants.PARK_TILE_SIZE;
    /// <summary>
    /// The first free node sits two tiles past the last station point; MakePoint also makes each
    /// tangent a third of this long.
    /// </summary>
    private const float NEW_NODE_DISTANCE = ParkConstants.PARK_TILE_SIZE * 2f;
    /// <summary>
    /// A new node dropped within one and a half tiles of point 0, measured flat, closes the track
    /// instead of being added.
    /// </summary>
    private const float CLOSE_TRACK_DISTANCE = ParkConstants.PARK_TILE_SIZE * 1.5f;
    /// <summary>
    /// A tap selects the nearest node whose screen position lies within this many pixels.
    /// </summary>
    private const float NODE_SELECTION_SCREEN_RADIUS = 40f;
    /// <summary>
    /// A height drag raises the node by this many world units per vertical screen pixel.
    /// </summary>
    private const float HEIGHT_PER_SCREEN_PIXEL = 0.1f;
    /// <summary>
    /// A twist drag banks the node by this many degrees per horizontal screen pixel.
    /// </summary>
    private const float BANK_PER_SCREEN_PIXEL = 0.5f;
    /// <summary>
    /// Height cap used when no limitation entry gives a positive maxHeight.
    /// </summary>
    private const float DEFAULT_MAX_HEIGHT = 60f;
    /// <summary>
    /// Distance between the anchor point and the first point of a new special insert.
    /// </summary>
    private const float SPECIAL_INSERT_GAP = ParkConstants.PARK_TILE_SIZE;

    /// <summary>
    /// Static, so it is shared by every editor; false while LoadCoasterTracks is still laying
    /// tracks and true once it has gone through the whole list.
    /// </summary>
    public static bool areCoastersLoaded = false;

    /// <summary>
    /// Chosen on the first drag event of a touch and kept until the touch ends.
    /// </summary>
    private enum DragMode
    {
        Move,
        Height,
        Twist,
    }

    /// <summary>
    /// Registered with EventSystem on entering the builder and unregistered in LeaveBuilderMode.
    /// </summary>
    private readonly Type[] eventsToListen = new[]
    {
        typeof(CoasterBuildingEvent),
    };

    /// <summary>
    /// Set on entering the builder. LeaveBuilderMode keeps it and the track references, because
    /// FinishBuilding still uses them afterwards; only Dispose clears them.
    /// </summary>
    private ParkEntity coasterEntity;
    private CoasterBrick coasterBrick;
    /// <summary>
    /// Point indexes of this spline are the shared index space for control nodes, specialty pieces
    /// and support posts, so every insertion or removal must shift all three.
    /// </summary>
    private SplineComputer computer;
    private SpecialtyPiecesContainer pieces;
    private CoasterSupportsManager supportsManager;
    private World world;
    private GameObject parkEntitiesParent;
    private GameObject trackContainer;
    /// <summary>
    /// Flat cubes over the coaster grid cells the editable track crosses, rebuilt on each track
    /// change.
    /// </summary>
    private GameObject blockMeshes;
    private CoasterNodeWidgets nodeWidgets;
    /// <summary>
    /// Holds control nodes only for editable points outside specialty pieces, so a list index is
    /// not a point index; FindSuperNode searches by pointIndex.
    /// </summary>
    private List<Node> nodes = new List<Node>();
    /// <summary>
    /// SelectNode clears selectedPiece and SelectSpecialtyPiece clears selectedNode, so at most one
    /// of the two is set after either call.
    /// </summary>
    private CoasterSuperNode selectedNode;
    private SpecialtyPiece selectedPiece;
    private bool inBuilderMode = false;
    private bool inRunTestMode = false;
    private bool showBlockMeshes = true;
    /// <summary>
    /// True from the first drag event of a touch until OnTouchEndedHandler, which uses it to send
    /// the end event only once per drag.
    /// </summary>
    private bool dragStarted = false;
    private DragMode dragMode = DragMode.Move;

    public bool InBuilderMode
    {
        get { return inBuilderMode; }
    }

    public bool InRunTestMode
    {
        get { return inRunTestMode; }
    }

    public ParkEntity CoasterEntity
    {
        get { return coasterEntity; }
    }

    public SplineComputer Computer
    {
        get { return computer; }
    }

    public List<Node> Nodes
    {
        get { return nodes; }
    }

    public CoasterSuperNode SelectedNode
    {
        get { return selectedNode; }
    }

    public SpecialtyPiece SelectedPiece
    {
        get { return selectedPiece; }
    }

    public bool AreBlockMeshesShown
    {
        get { return showBlockMeshes; }
    }

    #region Static
    /// <summary>
    /// The centre of the coaster grid cell (a park tile cut in COASTER_TILE_SUBDIVISION) holding position, at its height.
    /// </summary>
    public static Vector3 CoasterGridBlockPosition(Vector3 position)
    {
        // Floor to the cell, then add half a cell. With a cell of 1, x = 2.3 gives 2.5, and x =
        // -0.2 gives floor -1 and so -0.5, so negative positions also land on cell centres. The
        // height is kept.
        float x = (Mathf.Floor(position.x / CoasterTileSize) + 0.5f) * CoasterTileSize;
        float z = (Mathf.Floor(position.z / CoasterTileSize) + 0.5f) * CoasterTileSize;
        return new Vector3(x, position.y, z);
    }

    public static void ShowCoasterEditorMaxLengthWarningMessage()
    {
        // Body and title come from localization keys and are shown as a GameDialogView.
        GameDialog gameDialog = new GameDialog(Localization.Instance.GetLocalizedString("view__coaster_builder__dialog__long_track__body"));
        gameDialog.title = Localization.Instance.GetLocalizedString("view__coaster_builder__dialog__header__long_track__title");
        ViewManager.Instance.AddView(ViewID.GameDialogView, gameDialog);
    }

    /// <summary>
    /// The track resource of a coaster type, in its seasonal dress where there is one.
    /// </summary>
    public static string GetTrackResourceName(CoasterTypeEnum coasterType, string seasonal)
    {
        // Only Wooden and Metallic have a seasonal variant, each for one season: Wooden with
        // "Valentines" still gives Track_Wooden. Any type not listed gives DefaultTrack.
        switch (coasterType)
        {
            case CoasterTypeEnum.Wooden:
                return seasonal == SEASONAL_CHRISTMAS ? WoodenTrack_Christmas : WoodenTrack;
            case CoasterTypeEnum.Metallic:
                return seasonal == SEASONAL_VALENTINES ? MetallicTrack_Valentines : MetallicTrack;
            case CoasterTypeEnum.Hyper:
                return HyperTrack;
            case CoasterTypeEnum.Winged:
                return WingedTrack;
            case CoasterTypeEnum.Inverted:
                return InvertedTrack;
            case CoasterTypeEnum.Dive:
                return DiveTrack;
            case CoasterTypeEnum.Accelerator:
                return AcceleratorTrack;
            default:
                return DefaultTrack;
        }
    }
    #endregion Static

    /// <summary>
    /// Leaves the builder first, so the input handlers and event registration are removed before
    /// the references they use are cleared.
    /// </summary>
    public void Dispose()
    {
        if (inBuilderMode)
        {
            LeaveBuilderMode();
        }
        coasterEntity = null;
        coasterBrick = null;
        computer = null;
        pieces = null;
        supportsManager = null;
        world = null;
        parkEntitiesParent = null;
    }

    #region Track objects
    /// <summary>
    /// The track of a coaster entity: its spline, specialty pieces and supports, under its visual components.
    /// </summary>
    private static SplineComputer GetOrCreateTrack(ParkEntity entity, out SpecialtyPiecesContainer piecesContainer, out CoasterSupportsManager supports)
    {
        // The track goes under the visual components when the entity has them, else straight under
        // the entity object.
        GameObject visualsParent = entity.visualComponentsParent != null ? entity.visualComponentsParent : entity.gameObject;
        // An existing spline anywhere under the entity is reused, so calling this again for the
        // same entity adds no second track.
        SplineComputer splineComputer = entity.gameObject.GetComponentInChildren<SplineComputer>();
        if (splineComputer == null)
        {
            GameObject trackObject = new GameObject(TRACK_OBJECT_NAME);
            trackObject.transform.SetParent(visualsParent.transform, false);
            splineComputer = trackObject.AddComponent<SplineComputer>();
        }

        // A missing pieces container is added on the spline's own object.
        piecesContainer = entity.gameObject.GetComponentInChildren<SpecialtyPiecesContainer>();
        if (piecesContainer == null)
        {
            piecesContainer = splineComputer.gameObject.AddComponent<SpecialtyPiecesContainer>();
        }
        supports = entity.gameObject.GetComponentInChildren<CoasterSupportsManager>();
        if (supports == null)
        {
            // New supports are attached to the spline object and given the coaster type from the
            // entity's coaster data.
            supports = new GameObject(SUPPORTS_OBJECT_NAME).AddComponent<CoasterSupportsManager>().AttachToParent(splineComputer.gameObject);
            supports.SetCoasterType(((BaseCoasterData)entity.parkEntityData).coasterType);
        }
        return splineComputer;
    }

    /// <summary>
    /// A new coaster's track: the station's points along the entity's forward direction, then one free node.
    /// </summary>
    private static SplinePoint[] CreateStationPoints(ParkEntity entity)
    {
        Transform entityTransform = entity.gameObject.transform;
        // The player's rotation turns the entity's visual components, not its object (ParkEditor.RotateCurrentParkEntity)
        Vector3 forward = (entity.visualComponentsParent != null ? entity.visualComponentsParent.transform : entityTransform).forward;
        // Flattened so the station lies level even when the visuals are tilted. A forward pointing
        // straight up or down would vanish here, so Vector3.forward is used instead.
        forward.y = 0f;
        if (forward.sqrMagnitude < 0.0001f)
        {
            forward = Vector3.forward;
        }
        forward.Normalize();

        // NonEditableNodesIndex + 1 points: the two station points and one free node.
        SplinePoint[] points = new SplinePoint[NonEditableNodesIndex + 1];
        Vector3 start = entityTransform.position;
        for (int i = 0; i < points.Length; i++)
        {
            // With a tile of length T: point 0 at 0, point 1 at T, and point 2 at (2 - 1)·T + 2T =
            // 3T, that is, two tiles past the station end.
            float distance = i < NonEditableNodesIndex ? i * STATION_POINT_SPACING : (NonEditableNodesIndex - 1) * STATION_POINT_SPACING + NEW_NODE_DISTANCE;
            points[i] = MakePoint(start + forward * distance, forward);
        }
        return points;
    }

    private static SplinePoint MakePoint(Vector3 position, Vector3 direction)
    {
        // Smooth mirrored point whose tangents lie a third of NEW_NODE_DISTANCE behind and ahead
        // along direction, with the normal straight up (no bank).
        SplinePoint point = new SplinePoint();
        point.type = SplinePoint.Type.SmoothMirrored;
        point.position = position;
        point.tangent = position - direction * (NEW_NODE_DISTANCE / 3f);
        point.tangent2 = position + direction * (NEW_NODE_DISTANCE / 3f);
        point.normal = Vector3.up;
        point.size = 1f;
        point.color = Color.white;
        return point;
    }

    private void CreateControlNodes()
    {
        // Points inside a specialty piece get no control node; each piece gets its own selection
        // node from CreateSelectionNodes instead.
        trackContainer = new GameObject(TrackContainerName);
        nodes = new List<Node>();
        for (int i = NonEditableNodesIndex; i < computer.pointCount; i++)
        {
            if (CoasterTools.GetSpecialtyPieceContainingIndex(i, pieces) != null)
            {
                continue;
            }
            nodes.Add(CoasterTools.CreateControlNode(computer, i, trackContainer));
        }
        pieces.CreateSelectionNodes(computer);
    }

    private void DestroyControlNodes()
    {
        // Each node's spline connections are cleared before the container holding the nodes is
        // destroyed.
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i] != null)
            {
                nodes[i].ClearConnections();
            }
        }
        nodes.Clear();
        if (pieces != null)
        {
            pieces.DeleteSelectionNodes();
        }
        if (trackContainer != null)
        {
            UnityEngine.Object.Destroy(trackContainer);
            trackContainer = null;
        }
    }

    /// <summary>
    /// The coaster grid cells the editable track passes over, shown while building.
    /// </summary>
    private void UpdateBlockMeshes()
    {
        // Rebuilt from scratch, so the old object is destroyed first.
        if (blockMeshes != null)
        {
            UnityEngine.Object.Destroy(blockMeshes);
        }
        blockMeshes = new GameObject(BLOCK_MESHES_NAME);
        // The set keeps one block per cell even when several points lie over the same cell.
        HashSet<Vector3> cells = new HashSet<Vector3>();
        SplinePoint[] points = computer.GetPoints();
        for (int i = NonEditableNodesIndex; i < points.Length; i++)
        {
            // Height set to 0, so blocks lie on the ground under the track whatever the point's
            // height.
            Vector3 cell = CoasterGridBlockPosition(new Vector3(points[i].position.x, 0f, points[i].position.z));
            if (cells.Add(cell))
            {
                GameObject block = GameObject.CreatePrimitive(PrimitiveType.Cube);
                block.name = BLOCK_MESHES_NAME + "_" + i;
                // The collider is removed, so the blocks are visual only.
                UnityEngine.Object.Destroy(block.GetComponent<Collider>());
                block.transform.SetParent(blockMeshes.transform, false);
                block.transform.position = cell;
                // A thin tile one coaster cell wide.
                block.transform.localScale = new Vector3(CoasterTileSize, 0.1f, CoasterTileSize);
            }
        }
        // Hidden during a test run or when the player has switched blocks off.
        blockMeshes.SetActive(showBlockMeshes && !inRunTestMode);
    }

    private float GetMaxHeight()
    {
        CoasterLimitationData limitation = GetLimitation();
        // A missing entry or a maxHeight of 0 or less falls back to DEFAULT_MAX_HEIGHT.
        return limitation != null && limitation.maxHeight > 0 ? limitation.maxHeight : DEFAULT_MAX_HEIGHT;
    }

    private CoasterLimitationData GetLimitation()
    {
        CoasterLimitationData limitation;
        // Looked up by the coaster type; null when there is no brick, no database or no entry for
        // the type.
        if (coasterBrick != null && CoasterDatabase.CoasterLimitationsDatabase != null
            && CoasterDatabase.CoasterLimitationsDatabase.TryGetValue(coasterBrick.baseCoasterData.coasterType, out limitation))
        {
            return limitation;
        }
        return null;
    }
    #endregion Track objects

    #region Builder mode
    /// <summary>
    /// Starts building the coaster entity: a new one gets its station track; answers false when it is no coaster.
    /// </summary>
    public bool EnterCoasterBuilderMode(bool isNewCoaster, ParkEntity entity, GameObject parkEntitiesParent, World world)
    {
        // The entity needs a construction with a CoasterBrick, otherwise nothing changes and the
        // call answers false.
        if (entity == null || entity.construction == null)
        {
            return false;
        }
        CoasterBrick brick = entity.construction.GetBrick<CoasterBrick>();
        if (brick == null)
        {
            return false;
        }
        if (inBuilderMode)
        {
            // Leaving a previous session first keeps the input handlers and events from being
            // registered twice.
            LeaveBuilderMode();
        }

        // The database is ready before any limitation lookup (GetMaxHeight, TwistSelectedNode) can
        // run.
        CoasterDatabase.InitializeDatabase();

        coasterEntity = entity;
        coasterBrick = brick;
        this.parkEntitiesParent = parkEntitiesParent;
        this.world = world;
        computer = GetOrCreateTrack(entity, out pieces, out supportsManager);
        // A new coaster, or a saved track with no editable point, gets fresh station points on an
        // open track, and its layout stats are reset because no layout has been measured.
        if (isNewCoaster || computer.pointCount <= NonEditableNodesIndex)
        {
            computer.isClosed = false;
            computer.SetPoints(CreateStationPoints(entity));
            coasterBrick.ResetLayoutDependantStats();
        }

        Post.PreloadPostsForType(entity, brick.baseCoasterData.coasterType);
        inBuilderMode = true;
        inRunTestMode = false;
        selectedNode = null;
        selectedPiece = null;
        // The train stands still while the player edits; RunTest and FinishBuilding unpause it.
        coasterBrick.SetTrainPaused(true);

        // The nodes are created before the widgets and the selection, because SelectNodeAtIndex
        // finds its node in the nodes list.
        CreateControlNodes();
        UpdateBlockMeshes();
        AttachNodeWidgets();
        // A new coaster starts with its free node (index 2) selected, so a tap beyond it extends
        // the track at once.
        if (isNewCoaster)
        {
            SelectNodeAtIndex(NonEditableNodesIndex);
        }

        EventSystem.Register(this, eventsToListen);
        InputSystem.onTap += OnTapHandler;
        InputSystem.onDrag += OnDragHandler;
        InputSystem.onSingleTouchEnded += OnTouchEndedHandler;

        EventSystem.Dispatch(GameStateEvent.CoasterBuildingState);

        // Only an existing coaster adds CoasterBuildingView here, with the INITIALIZE command and
        // the entity.
        if (!isNewCoaster)
        {
            CoasterBuildingView.CoasterBuildingViewCommandStruct command = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            command.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.INITIALIZE;
            command.parkEntity = entity;
            ViewManager.Instance.AddView(ViewID.CoasterBuildingView, command);
        }
        return true;
    }

    private void AttachNodeWidgets()
    {
        // The node editor view is added first, because the widgets are handed to it through
        // UpdateView.
        ViewManager.Instance.AddView(ViewID.CoasterNodeEditorView, null);
        GameObject widgetsPrefab = Resources.Load<GameObject>(NODE_WIDGETS_PATH);
        // Without the prefab or its CoasterNodeWidgets component nodeWidgets stays null, and
        // ShowNodeWidgets then does nothing.
        if (widgetsPrefab == null)
        {
            return;
        }
        GameObject widgets = UnityEngine.Object.Instantiate(widgetsPrefab);
        nodeWidgets = widgets.GetComponent<CoasterNodeWidgets>();
        if (nodeWidgets == null)
        {
            UnityEngine.Object.Destroy(widgets);
            return;
        }
        CoasterNodeEditorView.CoasterNodeEditorData data = new CoasterNodeEditorView.CoasterNodeEditorData();
        data.updateType = CoasterNodeEditorView.CoasterNodeEditorUpdateType.AttachNodeWidgets;
        data.widgets = widgets;
        ViewManager.Instance.UpdateView(ViewID.CoasterNodeEditorView, data);
        // Hidden until a node or piece is selected.
        widgets.SetActive(false);
    }

    private void DetachNodeWidgets()
    {
        // The view gets the detach command before it is removed; the widgets object is destroyed
        // either way.
        if (ViewManager.Instance.IsActiveView(ViewID.CoasterNodeEditorView))
        {
            CoasterNodeEditorView.CoasterNodeEditorData data = new CoasterNodeEditorView.CoasterNodeEditorData();
            data.updateType = CoasterNodeEditorView.CoasterNodeEditorUpdateType.DetachNodeWidgets;
            ViewManager.Instance.UpdateView(ViewID.CoasterNodeEditorView, data);
            ViewManager.Instance.RemoveView(ViewID.CoasterNodeEditorView);
        }
        if (nodeWidgets != null)
        {
            UnityEngine.Object.Destroy(nodeWidgets.gameObject);
            nodeWidgets = null;
        }
    }

    private void LeaveBuilderMode()
    {
        // Undoes the registrations made in EnterCoasterBuilderMode, so events and input stop
        // reaching this editor.
        EventSystem.Unregister(this, eventsToListen);
        InputSystem.onTap -= OnTapHandler;
        InputSystem.onDrag -= OnDragHandler;
        InputSystem.onSingleTouchEnded -= OnTouchEndedHandler;

        DetachNodeWidgets();
        DestroyControlNodes();
        if (blockMeshes != null)
        {
            UnityEngine.Object.Destroy(blockMeshes);
            blockMeshes = null;
        }
        if (ViewManager.Instance.IsActiveView(ViewID.SpecialInsertSelectionView))
        {
            ViewManager.Instance.RemoveView(ViewID.SpecialInsertSelectionView);
        }

        selectedNode = null;
        selectedPiece = null;
        inBuilderMode = false;
        inRunTestMode = false;
    }

    /// <summary>
    /// Leaves the builder without a test run: the track stays as built, runs its train if closed, and is saved.
    /// </summary>
    public void ExitCoasterBuilderMode()
    {
        if (!inBuilderMode)
        {
            return;
        }
        // An open track has no valid layout, so its measured stats are dropped.
        // ExitRunTestModeToMainHUD keeps them instead.
        if (!computer.isClosed)
        {
            coasterBrick.ResetLayoutDependantStats();
        }
        FinishBuilding();
    }

    /// <summary>
    /// Leaves the builder after a validated test run: keeps the measured stats and goes back to the main HUD.
    /// </summary>
    public void ExitRunTestModeToMainHUD()
    {
        if (!inBuilderMode)
        {
            return;
        }
        FinishBuilding();
    }

    private void FinishBuilding()
    {
        // The entity and the closed flag are read before LeaveBuilderMode, which clears the
        // selection and the builder objects but not coasterEntity, coasterBrick or computer, which
        // are still used below.
        ParkEntity entity = coasterEntity;
        bool closed = computer.isClosed;
        LeaveBuilderMode();

        // A closed track opens the coaster to guests; an open one closes it
        entity.IsOpen = closed;
        entity.LogOpeningMetric();
        if (closed)
        {
            // A fresh train is put on the closed track and unpaused, because it was paused while
            // building.
            SetUpTrain(coasterEntity, coasterBrick, computer);
            coasterBrick.SetTrainPaused(false);
        }
        coasterBrick.ApplyColors(); // the supports and station made while building
        if (parkEntitiesParent != null)
        {
            // The entity goes back under the park entities parent when one was given on entering.
            entity.gameObject.transform.parent = parkEntitiesParent.transform;
        }

        ViewManager viewManager = ViewManager.Instance;
        // The park HUD views are added back.
        viewManager.AddView(ViewID.HORIZONTAL_CARDS_MENU_VIEW_ID, null);
        viewManager.AddView(ViewID.ADVANCED_UI_VIEW_ID, null);
        viewManager.AddView(ViewID.HEATMAPS_VIEW_ID, null);

        // The builder state is quit first, then the normal state is entered, then the park's
        // entity connections are checked.
        EventSystem.Dispatch(GameStateEvent.QuitCoasterBuildingState);
        EventSystem.Dispatch(GameStateEvent.NormalGameState);
        EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);

        // Asks for a server save of the changed coaster but not a world save.
        ParkChangedEventParameter parkChangedEvent = new ParkChangedEventParameter();
        parkChangedEvent.parkEntiyChanged = entity;
        parkChangedEvent.shouldCauseServerSave = true;
        parkChangedEvent.shouldSaveWorld = false;
        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkChangedEvent);
    }
    #endregion Builder mode

    #region Loading
    /// <summary>
    /// Lays the saved tracks of the park's coasters, their specialty pieces and modifiers, and starts their trains.
    /// </summary>
    public IEnumerator LoadCoasterTracks(List<ParkEntity> coasters)
    {
        // Reset for the whole run. Entities without a construction or without a CoasterBrick are
        // skipped, and each coaster laid yields one frame.
        areCoastersLoaded = false;
        CoasterDatabase.InitializeDatabase();
        for (int i = 0; i < coasters.Count; i++)
        {
            ParkEntity entity = coasters[i];
            if (entity == null || entity.construction == null)
            {
                continue;
            }
            CoasterBrick brick = entity.construction.GetBrick<CoasterBrick>();
            if (brick == null)
            {
                continue;
            }

            // Each coaster's save is read separately before its track is laid.
            CoasterSaveData saveData = new CoasterSaveData(entity);
            saveData.Load();
            LoadCoasterTrack(entity, brick, saveData);
            yield return null;
        }
        areCoastersLoaded = true;
    }

    /// <summary>
    /// Lays one coaster's saved track on its entity.
    /// </summary>
    public static void LoadCoasterTrack(ParkEntity entity, CoasterBrick brick, CoasterSaveData saveData)
    {
        SpecialtyPiecesContainer piecesContainer;
        CoasterSupportsManager supports;
        SplineComputer splineComputer = GetOrCreateTrack(entity, out piecesContainer, out supports);

        // A save needs more points than the station; with three saved points [0, 1, 2] it is used,
        // with two or none the station layout is rebuilt on an open track.
        if (saveData.splinePoints != null && saveData.splinePoints.Length > NonEditableNodesIndex)
        {
            splineComputer.SetPoints(saveData.splinePoints);
            splineComputer.isClosed = saveData.closedTrack;
        }
        else
        {
            splineComputer.SetPoints(CreateStationPoints(entity));
            splineComputer.isClosed = false;
        }

        if (saveData.specialtyPieces != null)
        {
            // The pieces are rebuilt from the save, and each one whose insert data is found by id
            // is counted on the brick; unknown ids are skipped.
            piecesContainer.InitializeWithPiecesArray(saveData.specialtyPieces, brick.baseCoasterData.coasterType);
            for (int p = 0; p < piecesContainer.Pieces.Count; p++)
            {
                CoasterSpecialInsertData insertData = CardDatabase.GetSpecialtyPieceData(piecesContainer.Pieces[p].GetSpecialtyPieceData().identificationName);
                if (insertData != null)
                {
                    brick.AddSpecialInsert(insertData);
                }
            }
        }

        Post.PreloadPostsForType(entity, brick.baseCoasterData.coasterType);
        // A post is added at each editable point where the supports allow one.
        for (int i = NonEditableNodesIndex; i < splineComputer.pointCount; i++)
        {
            SplinePoint point = splineComputer.GetPoint(i);
            if (supports.CanPlacePost(point.position))
            {
                supports.AddPost(splineComputer, brick.baseCoasterData.coasterType, point, i);
            }
        }
        CoasterBrick saved = new CoasterBrick(brick);
        saved.CopyForPresim(brick); // the totals it was saved with
        brick.LoadStationModifier(saveData.coasterStationModifierDataIDName, null);
        brick.LoadTrainModifier(saveData.coasterTrainModifierDataIDName);
        brick.UpdateBonusStats(); // the inserts' and modifiers' bonuses counted as when the builder adds them, for the next test
        // Copies back onto the brick the totals the snapshot took before the modifiers were
        // loaded, so the loaded coaster keeps the figures it was saved with.
        brick.CopyForPresim(saved);

        // Only a closed track opens the coaster and gets a train.
        entity.IsOpen = splineComputer.isClosed;
        if (splineComputer.isClosed)
        {
            SetUpTrain(entity, brick, splineComputer);
        }
        brick.ApplyColors();
    }

    /// <summary>
    /// Puts the coaster's train (its modifier's, else its base train) on the track.
    /// </summary>
    private static Train SetUpTrain(ParkEntity entity, CoasterBrick brick, SplineComputer splineComputer)
    {
        // A previous train under the spline is destroyed before the new one is added.
        Train previous = splineComputer.GetComponentInChildren<Train>();
        if (previous != null)
        {
            UnityEngine.Object.Destroy(previous.gameObject);
        }
        string trainId = brick.GetTrainIDToUse();
        GameObject trainPrefab = Resources.Load<GameObject>(CoasterResourcesFolder + trainId);
        // Without a prefab for the train id, an empty object named Train is used.
        GameObject trainObject = trainPrefab != null ? UnityEngine.Object.Instantiate(trainPrefab) : new GameObject(TRAIN_OBJECT_NAME);
        trainObject.name = TRAIN_OBJECT_NAME;
        trainObject.transform.SetParent(splineComputer.transform, false);

        Train train = trainObject.GetComponent<Train>();
        if (train == null)
        {
            train = trainObject.AddComponent<Train>();
        }
        // Any wagon slot left empty gets a new object with a SplineFollower under the train.
        for (int i = 0; i < train.wagons.Length; i++)
        {
            if (train.wagons[i] == null)
            {
                GameObject wagon = new GameObject("Wagon" + i);
                wagon.transform.SetParent(trainObject.transform, false);
                wagon.AddComponent<SplineFollower>();
                train.wagons[i] = wagon;
            }
        }

        // Set up for the coaster type and the spline, then handed to the brick, which pauses and
        // unpauses it.
        train.SetTrainParameters(brick.baseCoasterData.coasterType);
        train.SetComputer(splineComputer);
        brick.SetCoasterTrain(train);
        return train;
    }
    #endregion Loading

    #region Nodes
    /// <summary>
    /// A null node hides the widgets and shows the no-selection state in the building view.
    /// </summary>
    public void SelectNode(CoasterSuperNode node)
    {
        selectedPiece = null;
        selectedNode = node;
        if (node == null)
        {
            ShowNodeWidgets(null);
            CoasterBuildingView.UpdateViewUnselectedNode(CoasterSuperNode.InfluenceType.None);
            return;
        }

        ShowNodeWidgets(node.gameObject);
        // On an open track of 5 points, index 2 gets the first-node update, index 4 the last-node
        // update and index 3 the plain one. On a closed track no node counts as last.
        if (node.pointIndex == NonEditableNodesIndex)
        {
            CoasterBuildingView.UpdateViewFirstNodeSelected(node.influenceType);
        }
        else if (node.pointIndex == computer.pointCount - 1 && !computer.isClosed)
        {
            CoasterBuildingView.UpdateViewLastNodeSelected(node.influenceType);
        }
        else
        {
            CoasterBuildingView.UpdateViewNodeSelected(node.influenceType);
        }
    }

    public void SelectNodeAtIndex(int pointIndex)
    {
        SelectNode(FindSuperNode(pointIndex));
    }

    /// <summary>
    /// A null piece hides the widgets and leaves the view as it was.
    /// </summary>
    public void SelectSpecialtyPiece(SpecialtyPiece piece)
    {
        selectedNode = null;
        selectedPiece = piece;
        ShowNodeWidgets(piece != null ? piece.Selector : null);
        if (piece != null)
        {
            CoasterBuildingView.UpdateViewSpecialNodeSelected(CoasterSuperNode.InfluenceType.None, piece.GetSpecialtyPieceData().identificationName);
        }
    }

    private void ShowNodeWidgets(GameObject target)
    {
        if (nodeWidgets == null)
        {
            return;
        }
        nodeWidgets.SetNodeToFollow(target);
        // The mode is read from selectedPiece, so both select methods set their fields before
        // calling this.
        nodeWidgets.SetMode(selectedPiece != null ? CoasterNodeWidgets.Mode.InsertEditing : CoasterNodeWidgets.Mode.NodeEditing);
        nodeWidgets.gameObject.SetActive(target != null);
    }

    /// <summary>
    /// Linear search by point index; null for station points, for points inside a piece and for
    /// indexes out of range.
    /// </summary>
    private CoasterSuperNode FindSuperNode(int pointIndex)
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            CoasterSuperNode superNode = nodes[i].GetComponent<CoasterSuperNode>();
            if (superNode != null && superNode.pointIndex == pointIndex)
            {
                return superNode;
            }
        }
        return null;
    }

    public void UnselectNode()
    {
        SelectNode(null);
    }

    /// <summary>
    /// Adds a node after the last one at position (on the coaster grid); a node put near the station closes the track.
    /// </summary>
    public bool AddNode(Vector3 position)
    {
        // Nodes are only added in the builder, outside a test run, and on an open track.
        if (!inBuilderMode || inRunTestMode || computer.isClosed)
        {
            return false;
        }
        // The length is checked before adding, so a track already over the limit gets the warning
        // and no new node.
        if (computer.CalculateLength() > ParkConstants.MAX_COASTER_LENGTH_ALLOWED_IN_EDIT)
        {
            ShowCoasterEditorMaxLengthWarningMessage();
            return false;
        }

        Vector3 stationStart = computer.GetPoint(0).position;
        Vector3 flatPosition = new Vector3(position.x, stationStart.y, position.z);
        // Closing is measured flat at the station's height and needs more than three points, so
        // the track cannot close on its first free node alone.
        if (computer.pointCount > NonEditableNodesIndex + 1 && Vector3.Distance(flatPosition, stationStart) <= CLOSE_TRACK_DISTANCE)
        {
            CloseTrack();
            return true;
        }

        // Snapped to a cell centre on the ground plane, with the height clamped between 0 and the
        // height limit.
        Vector3 gridPosition = CoasterGridBlockPosition(position);
        gridPosition.y = Mathf.Clamp(position.y, 0f, GetMaxHeight());
        SplinePoint last = computer.GetPoint(computer.pointCount - 1);
        Vector3 direction = gridPosition - last.position;
        // A tap in the same cell and at the same height as the last point gives no direction, and
        // nothing is added.
        if (direction.sqrMagnitude < 0.0001f)
        {
            return false;
        }
        // Appended after the last point and selected, so further taps keep extending the track.
        int index = computer.pointCount;
        CoasterTools.InsertNode(computer, index, MakePoint(gridPosition, direction.normalized), supportsManager, pieces, trackContainer, ref nodes, null, false);
        OnTrackChanged();
        SelectNodeAtIndex(index);
        return true;
    }

    /// <summary>
    /// Joins the last node back to the station.
    /// </summary>
    public void CloseTrack()
    {
        computer.isClosed = true;
        OnTrackChanged();
        UnselectNode();
        // Reports the closed track to the tutorial.
        EventSystem.Dispatch(TutorialEvent.Tutorial, "CoasterCloseTrack", 1);
    }

    public bool RemoveSelectedNode()
    {
        // A node is needed, and station points cannot be removed.
        if (selectedNode == null || selectedNode.pointIndex < NonEditableNodesIndex)
        {
            return false;
        }
        // The track needs an editable node past the station
        if (computer.pointCount <= NonEditableNodesIndex + 1)
        {
            return false;
        }
        int index = selectedNode.pointIndex;
        // Cleared before removal, since its node object goes with the point.
        selectedNode = null;
        CoasterTools.RemoveNode(computer, index, supportsManager, pieces, trackContainer, ref nodes, true);
        // Removing any node reopens the track.
        computer.isClosed = false;
        OnTrackChanged();
        UnselectNode();
        return true;
    }

    /// <summary>
    /// Moves the selected node (a wide influence drags its neighbours half the way) and keeps it in the park and under the height limit.
    /// </summary>
    public void MoveSelectedNode(Vector3 delta)
    {
        if (selectedPiece != null)
        {
            // A selected piece moves as a whole with all its points.
            selectedPiece.Move(delta, computer, supportsManager, pieces, ref nodes, null);
            OnTrackChanged();
            return;
        }
        if (selectedNode == null)
        {
            return;
        }
        MoveNode(selectedNode, delta);
        if (selectedNode.influenceType == CoasterSuperNode.InfluenceType.Wide)
        {
            // Neighbours are moved only when they are control nodes; a station point or a piece
            // point next to the node stays.
            Vector3 neighbourDelta = delta * CoasterSuperNode.WIDE_INFLUENCE_RATIO;
            CoasterSuperNode previous = FindSuperNode(selectedNode.pointIndex - 1);
            CoasterSuperNode next = FindSuperNode(selectedNode.pointIndex + 1);
            if (previous != null)
            {
                MoveNode(previous, neighbourDelta);
            }
            if (next != null)
            {
                MoveNode(next, neighbourDelta);
            }
        }
        OnTrackChanged();

        Vector3 position = selectedNode.transform.position;
        // A height drag shows the rounded height; a flat move shows the position in coaster cells,
        // x and z.
        if (delta.y != 0f)
        {
            int height = Mathf.RoundToInt(position.y);
            CoasterBuildingView.UpdateInfoUIPositionText(height, 0);
        }
        else
        {
            CoasterBuildingView.UpdateInfoUIPositionText(Mathf.RoundToInt(position.x / CoasterTileSize), Mathf.RoundToInt(position.z / CoasterTileSize));
        }
    }

    private void MoveNode(CoasterSuperNode node, Vector3 delta)
    {
        Vector3 position = node.transform.position + delta;
        // Kept between 0 and the height limit and, when a world is set, inside its bounds at scale
        // 1.
        position.y = Mathf.Clamp(position.y, 0f, GetMaxHeight());
        if (world != null)
        {
            Bbox2_s bounds = world.GetWorldBounds();
            Vector2 clamped = bounds.clamp(new Vector2(position.x, position.z), 1f);
            position.x = clamped.x;
            position.z = clamped.y;
        }
        node.transform.position = position;

        // Dreamteck nodes move their points at the end of the frame; the builder reads the track at once
        SplinePoint[] points = computer.GetPoints();
        Vector3 moved = position - points[node.pointIndex].position;
        points[node.pointIndex].position = position;
        // The tangents move by the same offset as the point, so the curve keeps its shape around
        // the node.
        points[node.pointIndex].tangent += moved;
        points[node.pointIndex].tangent2 += moved;
        computer.SetPoints(points);
    }

    /// <summary>
    /// Banks the selected node by angle degrees around the track's direction.
    /// </summary>
    public void TwistSelectedNode(float angle)
    {
        if (selectedPiece != null)
        {
            selectedPiece.Rotate(angle);
            OnTrackChanged();
            return;
        }
        if (selectedNode == null)
        {
            return;
        }
        SplinePoint[] points = computer.GetPoints();
        int index = selectedNode.pointIndex;
        Vector3 forward = CoasterTools.ComputeTangentVectorInPosition(computer, points[index].position);
        // Without a positive limitation, banking is limited to ±180°.
        float maxBank = GetLimitation() != null && GetLimitation().maxBank > 0f ? GetLimitation().maxBank : 180f;
        float current = CoasterTools.ComputeAngleOfPoint(points[index].normal, forward);
        // Example: current bank 30°, angle 20° and maxBank 45° give a target of 45°, so the normal
        // turns only 15° around the track direction.
        float target = Mathf.Clamp(current + angle, -maxBank, maxBank);
        points[index].normal = Quaternion.AngleAxis(target - current, forward) * points[index].normal;
        computer.SetPoints(points);
        OnTrackChanged();
    }

    public void ToggleInfluenceType()
    {
        if (selectedNode == null)
        {
            return;
        }
        // The node switches its influence type and the view's buttons show the new one.
        CoasterBuildingView.UpdateInfluenceTypeButtons(selectedNode.ToggleInfluenceType());
    }

    public void ToggleBlockMeshes()
    {
        // The choice is kept and applied again by UpdateBlockMeshes and BackToEditMode.
        showBlockMeshes = !showBlockMeshes;
        if (blockMeshes != null)
        {
            blockMeshes.SetActive(showBlockMeshes && !inRunTestMode);
        }
    }

    /// <summary>
    /// Called after every track edit: rebuilds the blocks and refreshes the length shown in the
    /// building view.
    /// </summary>
    private void OnTrackChanged()
    {
        UpdateBlockMeshes();
        CoasterBuildingViewUpdate();
    }

    private void CoasterBuildingViewUpdate()
    {
        // Only updated while the building view is open.
        if (ViewManager.Instance.IsActiveView(ViewID.CoasterBuildingView))
        {
            CoasterBuildingView.CoasterBuildingViewCommandStruct command = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            command.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_COASTER_LENGTH_INFO;
            ViewManager.Instance.UpdateView(ViewID.CoasterBuildingView, command);
        }
    }
    #endregion Nodes

    #region Special inserts and modifiers
    /// <summary>
    /// Puts a special insert after the selected node (else after the last node) and counts it on the coaster.
    /// </summary>
    public SpecialtyPiece AddSpecialInsert(CoasterSpecialInsertData insertData)
    {
        // No insert on a closed track or for missing data, and none on a track already over the
        // length limit.
        if (insertData == null || computer.isClosed)
        {
            return null;
        }
        if (computer.CalculateLength() > ParkConstants.MAX_COASTER_LENGTH_ALLOWED_IN_EDIT)
        {
            ShowCoasterEditorMaxLengthWarningMessage();
            return null;
        }

        // Added to the container first, and removed again when its points cannot be placed.
        SpecialtyPiece piece = pieces.AddPiece(insertData);
        if (piece == null)
        {
            return null;
        }

        // Without a selection the insert goes after the last point.
        int afterIndex = selectedNode != null ? selectedNode.pointIndex : computer.pointCount - 1;
        SplinePoint anchor = computer.GetPoint(afterIndex);
        Vector3 direction = CoasterTools.ComputeTangentVectorInPosition(computer, anchor.position);
        // The last point's direction is taken from the previous point towards it.
        if (afterIndex == computer.pointCount - 1)
        {
            direction = anchor.position - computer.GetPoint(afterIndex - 1).position;
        }
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.0001f)
        {
            direction = Vector3.forward;
        }
        direction.Normalize();

        // The piece's points lie around its offset along +x (SpecialtyPiece.GetPieceOffset, MirrorPiece): its first point goes the gap ahead
        Vector3 offset = CoasterGridBlockPosition(anchor.position + direction * SPECIAL_INSERT_GAP - Quaternion.FromToRotation(Vector3.right, direction) * piece.GetSplinePoints(false)[0].position);
        // The piece starts at the anchor's height.
        offset.y = anchor.position.y;
        SplinePoint[] piecePoints = piece.GetSplinePointsOffsettedToPositionAndOrientation(offset, direction, false, 0f, GetMaxHeight());
        if (piecePoints == null || piecePoints.Length == 0)
        {
            pieces.RemovePiece(piece);
            return null;
        }

        // Example: 6 points, anchor 3 and a 4-point piece give 10 points, with the piece at 4 to 7
        // and the old points 4 and 5 moved to 8 and 9.
        int startIndex = afterIndex + 1;
        SplinePoint[] points = computer.GetPoints();
        SplinePoint[] newPoints = new SplinePoint[points.Length + piecePoints.Length];
        for (int i = 0, j = 0; i < newPoints.Length; i++)
        {
            if (i >= startIndex && i < startIndex + piecePoints.Length)
            {
                newPoints[i] = piecePoints[i - startIndex];
            }
            else
            {
                newPoints[i] = points[j++];
            }
        }

        // Nodes are disconnected before the points change, piece and node indexes are shifted,
        // posts are moved, and only then are nodes reconnected to the new array.
        pieces.DisconnectControlNodes();
        pieces.UpdateIndexes(startIndex - 1, piecePoints.Length);
        piece.StartIndex = startIndex;
        computer.SetPoints(newPoints);
        ShiftNodesFrom(startIndex, piecePoints.Length);
        if (supportsManager != null)
        {
            supportsManager.MovePostIndexesFromIndex(startIndex, piecePoints.Length);
        }
        pieces.ReconnectControlNodes(computer, false);
        piece.GenerateSelectionNode(computer, trackContainer);

        // Counted on the brick, and the bonuses are recomputed to include it.
        coasterBrick.AddSpecialInsert(insertData);
        coasterBrick.UpdateBonusStats();
        OnTrackChanged();
        SelectSpecialtyPiece(piece);
        return piece;
    }

    /// <summary>
    /// Nodes at or past index move by places (negative when points are removed) and are reconnected
    /// to their new point.
    /// </summary>
    private void ShiftNodesFrom(int index, int places)
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            CoasterSuperNode superNode = nodes[i].GetComponent<CoasterSuperNode>();
            if (superNode != null && superNode.pointIndex >= index)
            {
                superNode.pointIndex += places;
                nodes[i].ClearConnections();
                nodes[i].AddConnection(computer, superNode.pointIndex);
            }
        }
    }

    public bool RemoveSelectedSpecialInsert()
    {
        SpecialtyPiece piece = selectedPiece;
        if (piece == null)
        {
            return false;
        }
        int start = piece.StartIndex;
        // End index is inclusive: a piece from 4 to 7 has 4 points.
        int count = piece.EndIndex - piece.StartIndex + 1;
        string insertId = piece.GetSpecialtyPieceData().identificationName;

        SplinePoint[] points = computer.GetPoints();
        SplinePoint[] newPoints = new SplinePoint[points.Length - count];
        // Copies every point outside the piece, in order.
        for (int i = 0, j = 0; i < points.Length; i++)
        {
            if (i < start || i >= start + count)
            {
                newPoints[j++] = points[i];
            }
        }

        selectedPiece = null;
        pieces.DisconnectControlNodes();
        pieces.RemovePiece(piece);
        pieces.UpdateIndexes(start, -count);
        computer.SetPoints(newPoints);
        // Removing an insert reopens the track.
        computer.isClosed = false;
        ShiftNodesFrom(start + count, -count);
        if (supportsManager != null)
        {
            // Posts on the removed points are dropped, from the highest index down, then later
            // posts move back by count.
            for (int i = start + count - 1; i >= start; i--)
            {
                if (supportsManager.FindPostByPointIndex(i) != null)
                {
                    supportsManager.RemovePostByIndex(i);
                }
            }
            supportsManager.MovePostIndexesFromIndex(start + count, -count);
        }
        pieces.ReconnectControlNodes(computer, false);

        // Uncounted by id, and the bonuses are recomputed.
        coasterBrick.RemoveSpecialInsert(insertId);
        coasterBrick.UpdateBonusStats();
        OnTrackChanged();
        UnselectNode();
        return true;
    }

    public void MirrorSelectedSpecialPiece()
    {
        if (selectedPiece != null)
        {
            selectedPiece.MirrorPiece(computer);
            OnTrackChanged();
        }
    }

    public bool ChangeTrainModifier(object trainData)
    {
        // The brick decides whether the data is a valid change; when it refuses, nothing else
        // happens.
        if (!coasterBrick.ChangeTrainModifier(trainData))
        {
            return false;
        }
        // Only a closed track has a train to replace; it runs during a test run and stays paused
        // while editing.
        if (computer.isClosed)
        {
            SetUpTrain(coasterEntity, coasterBrick, computer);
            coasterBrick.SetTrainPaused(!inRunTestMode);
        }
        SpecialInsertSelectionView.RefreshView();
        return true;
    }

    public bool ChangeStationModifier(object stationData)
    {
        // Refreshes the selection view only when the brick accepts the change.
        bool changed = coasterBrick.ChangeStationModifier(stationData, null);
        if (changed)
        {
            SpecialInsertSelectionView.RefreshView();
        }
        return changed;
    }
    #endregion Special inserts and modifiers

    #region Run test
    /// <summary>
    /// Runs the train once around the closed track, reads the layout's E/I/N into the coaster and shows them.
    /// </summary>
    public Train.TrackLayoutParameters RunTest()
    {
        Train.TrackLayoutParameters parameters = new Train.TrackLayoutParameters();
        // Outside the builder or on an open track, default parameters are returned and nothing
        // changes.
        if (!inBuilderMode || !computer.isClosed)
        {
            return parameters;
        }

        // The selection, the nodes and the blocks are hidden for the test run.
        inRunTestMode = true;
        SelectNode(null);
        if (trackContainer != null)
        {
            trackContainer.SetActive(false);
        }
        if (blockMeshes != null)
        {
            blockMeshes.SetActive(false);
        }

        // A fresh train sweeps the track once, its result sets the brick's layout stats, and then
        // it runs.
        Train train = SetUpTrain(coasterEntity, coasterBrick, computer);
        parameters = train.SweepCoasterOnce(coasterEntity);
        coasterBrick.ComputeLayoutDependantStats(parameters);
        coasterBrick.SetTrainPaused(false);

        CoasterBuildingView.UpdateCoasterStatsInRunTestView(parameters);
        // Reported to the challenges on each test run.
        ChallengeManager.Instance.TestCoaster();
        return parameters;
    }

    public void BackToEditMode()
    {
        // The train is paused again and the nodes shown; the blocks come back only when switched
        // on.
        inRunTestMode = false;
        coasterBrick.SetTrainPaused(true);
        if (trackContainer != null)
        {
            trackContainer.SetActive(true);
        }
        if (blockMeshes != null)
        {
            blockMeshes.SetActive(showBlockMeshes);
        }
    }
    #endregion Run test

    #region Input
    private void OnTapHandler(Vector2 tapPosition)
    {
        // Taps are ignored during a test run.
        if (!inBuilderMode || inRunTestMode)
        {
            return;
        }
        Camera camera = Camera.main;
        if (camera != null)
        {
            CoasterSuperNode closest = null;
            float closestDistance = NODE_SELECTION_SCREEN_RADIUS;
            // Picks the node nearest on screen within the selection radius; the first tap near a
            // node selects it.
            for (int i = 0; i < nodes.Count; i++)
            {
                Vector3 screen = camera.WorldToScreenPoint(nodes[i].transform.position);
                float distance = Vector2.Distance(new Vector2(screen.x, screen.y), tapPosition);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = nodes[i].GetComponent<CoasterSuperNode>();
                }
            }
            if (closest != null)
            {
                SelectNode(closest);
                return;
            }
        }

        // A tap away from every node extends the track when the last point is selected, at that
        // node's height, and otherwise clears the selection.
        bool lastSelected = selectedNode != null && selectedNode.pointIndex == computer.pointCount - 1;
        if (lastSelected)
        {
            Vector3 ground = CameraUtils.ScreenToGround(tapPosition, 0f);
            ground.y = selectedNode.transform.position.y;
            AddNode(ground);
        }
        else
        {
            UnselectNode();
        }
    }

    private void OnDragHandler(Vector2 previousPosition, Vector2 currentPosition)
    {
        // Nothing to drag without a selection.
        if (!inBuilderMode || inRunTestMode || (selectedNode == null && selectedPiece == null))
        {
            return;
        }
        // The first drag event fixes the mode from where the finger started: on the height widget,
        // on the twist widget, or elsewhere for a move.
        if (!dragStarted)
        {
            dragStarted = true;
            dragMode = DragMode.Move;
            // The camera holds still while the player drags the track
            EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterStart);
            if (nodeWidgets != null)
            {
                if (nodeWidgets.IsHeightButtonPressed(previousPosition))
                {
                    dragMode = DragMode.Height;
                }
                else if (nodeWidgets.IsTwistButtonPressed(previousPosition))
                {
                    dragMode = DragMode.Twist;
                }
            }
        }

        switch (dragMode)
        {
            case DragMode.Height:
                // Example: a 10-pixel drag upwards raises the node by 1 unit.
                MoveSelectedNode(new Vector3(0f, (currentPosition.y - previousPosition.y) * HEIGHT_PER_SCREEN_PIXEL, 0f));
                break;
            case DragMode.Twist:
                // Example: a 10-pixel drag to the right banks by 5°.
                TwistSelectedNode((currentPosition.x - previousPosition.x) * BANK_PER_SCREEN_PIXEL);
                break;
            default:
                // The move is the difference of the two touch points projected onto the ground,
                // kept flat.
                Vector3 delta = CameraUtils.ScreenToGround(currentPosition, 0f) - CameraUtils.ScreenToGround(previousPosition, 0f);
                delta.y = 0f;
                MoveSelectedNode(delta);
                break;
        }
    }

    private void OnTouchEndedHandler()
    {
        // A tap without a drag does nothing here.
        if (!dragStarted)
        {
            return;
        }
        dragStarted = false;
        EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterEnded);
        // After a move, the node is dropped on the nearest cell centre; height and twist drags are
        // not snapped.
        if (selectedNode != null && dragMode == DragMode.Move)
        {
            // Drop the node on the coaster grid
            Vector3 position = selectedNode.transform.position;
            Vector3 snapped = CoasterGridBlockPosition(position);
            MoveSelectedNode(snapped - position);
        }
        CoasterBuildingView.CloseInfoView();
    }
    #endregion Input

    public void HandleEvent(IComparable gameEvent, object data)
    {
        // Events other than coaster building events, or any event outside the builder, are
        // ignored.
        if (!(gameEvent is CoasterBuildingEvent) || !inBuilderMode)
        {
            return;
        }
        switch ((CoasterBuildingEvent)gameEvent)
        {
            case CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode:
                RunTest();
                break;
            case CoasterBuildingEvent.SwitchCoasterBuilderModeRunTestToEditMode:
                BackToEditMode();
                break;
            case CoasterBuildingEvent.OpenSpecialInsertSelectionView:
                SpecialInsertSelectionView.OpenView(coasterBrick, SpecialInsertSelectionView.ViewCardType.SPECIAL_INSERTS);
                break;
            case CoasterBuildingEvent.OpenTrainModifierSelectionSelectionView:
                SpecialInsertSelectionView.OpenView(coasterBrick, SpecialInsertSelectionView.ViewCardType.TRAIN_MODIFIERS);
                break;
            case CoasterBuildingEvent.OpenStationModifierSelectionView:
                SpecialInsertSelectionView.OpenView(coasterBrick, SpecialInsertSelectionView.ViewCardType.STATION_MODIFIERS);
                break;
            case CoasterBuildingEvent.AddSpecialInsert:
                // Anything other than insert data is ignored; an added insert also closes the
                // selection view.
                if (data is CoasterSpecialInsertData)
                {
                    AddSpecialInsert((CoasterSpecialInsertData)data);
                    SpecialInsertSelectionView.CloseView();
                }
                break;
            case CoasterBuildingEvent.ChangeTrainModifier:
                ChangeTrainModifier(data);
                break;
            case CoasterBuildingEvent.ChangeStationModifier:
                ChangeStationModifier(data);
                break;
            case CoasterBuildingEvent.DeselectSuperNode:
            case CoasterBuildingEvent.UnselectNode:
                UnselectNode();
                break;
            case CoasterBuildingEvent.SelectLastSuperNode:
                // If the last point belongs to a piece, no node is found and the selection is
                // cleared.
                SelectNodeAtIndex(computer.pointCount - 1);
                break;
            case CoasterBuildingEvent.RemoveSpecialInsert:
                RemoveSelectedSpecialInsert();
                break;
            case CoasterBuildingEvent.RemoveNode:
                RemoveSelectedNode();
                break;
            case CoasterBuildingEvent.ToggleInfluenceType:
                ToggleInfluenceType();
                break;
            case CoasterBuildingEvent.ToggleBlockMeshes:
                ToggleBlockMeshes();
                break;
            case CoasterBuildingEvent.MirrorSpecialPiece:
                MirrorSelectedSpecialPiece();
                break;
        }
    }
}
