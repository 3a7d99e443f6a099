using System;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.L10N;
using UnityEngine;
using Evrivik.RCTM.Analytic;
using Copper.Utils;

public class ParkEntity : IEventObserver
{
    public GameObject visualComponentsParent;
    public GameObject parkEntityModels;

    private const char PARK_ENTITY_NAME_APPENDIX_SEPARATOR = ' ';

    private GameObject parentObject;

    private bool isEditingOrVisualizing = false;
    private Vector3 iconMarkerPositionAnchor;

    protected Guid? guid = null;
    public GameObject gameObject = null;
    public ParkEntityConstruction construction = new ParkEntityConstruction();

    private String parkEntityName = null;
    protected BaseCardData entityData = null;
    protected ParkConstants.RotationAngleMultiplier parkEntityRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
    private string mainColorCardId = null;
    private string secondaryColorCardId = null;
    private string detailColorCardId = null;

    /*
     * Identifiers
     */
    // The instance number in the park of this instance of entity data.
    public int instanceNumber = ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;

    // A flag that tells if the entity is open iff the card is of type BYO, a.k.a. a coaster with a station.
    // This flag changes to true when the player confirms his/her construction, i.e. set the coaster's station,
    // and inversely it changes to false when the player wants to edit the coaster placement.
    private bool isOpen = false;

    // The flag that tells if the coaster opening has been logged already
    private bool hasLoggedCoasterOpening = false;

    /*
     * Position, connection and pathfinding
     */
    // The position in the park grid
    protected Point positionInGrid;

    // States if the entity is actually connected to a path
    private bool connectedToPath = false;

    // States if the entity is actually connected to the park entrance directly or through other entities, considering coasters exclude the station path tiles
    private bool connectedToEntrance = false;

    // When connected to the entrance, this member refers to the coaster tile or tiles of the coaster that
    // are connected to the paths and therefore are connected to the entrance.
    // You might think changing the port or starting point of a coaster could change the entrancePosition,
    // nonetheless, the pathfinding logic doesn't require that any coaster port or starting point be connected
    // to the entrance. What is required though is that any connected tile of the coaster be connected to the
    // entrance, since all tiles can act as ports and all tiles can the starting point.
    public WorldBlock GetEntrance()
    {
        return entrancePosition;
    }

    protected WorldBlock entrancePosition = null;

    private Action<ParkEntity> OnParkEntityCreationDone;

    public Guid? UniqueId
    {
        get { return guid; }
    }

    public string ParkEntityName
    {
        get
        {
            return parkEntityName;
        }
    }
    public String MainColorCardId
    {
        get
        {
            return mainColorCardId;
        }
    }
    public String SecondaryColorCardId
    {
        get
        {
            return secondaryColorCardId;
        }
    }
    public String DetailColorCardId
    {
        get
        {
            return detailColorCardId;
        }
    }
    public bool IsOpen
    {
        get
        {
            /*
             * Always return true if it's not a BYO, since the flag is used only by coasters.
             */
            if (this.parkEntityData.cardType != CardTypeEnum.BYO)
            {
                return true;
            }
            return this.isOpen;
        }
        set
        {
            /*
             * Always consider the value as true if it's not a BYO, since the flag is used only by coasters.
             * In other words, set the flag only for BYO Coasters.
             */
            if (this.parkEntityData.cardType == CardTypeEnum.BYO)
            {
                this.isOpen = value;
            }
        }
    }


    /// <summary>
    /// Every entity made here listens to NatureEvents, and Dispose removes that registration.
    /// </summary>
    private ParkEntity() : base()
    {
        guid = Guid.NewGuid();

        this.isOpen = false;

        EventSystem.Register(this, new Type[] { typeof(NatureEvents) });
    }

    // Creates a copy of the given entity, sharing its game objects and copying its construction state
    public ParkEntity(ParkEntity e)
    {
        gameObject = e.gameObject;
        visualComponentsParent = e.visualComponentsParent;
        construction = new ParkEntityConstruction(e.construction);
        guid = e.guid;
        instanceNumber = e.instanceNumber;
        parkEntityName = e.parkEntityName;
        entityData = e.entityData;
        parkEntityRotation = e.parkEntityRotation;
        positionInGrid = e.positionInGrid;
        connectedToPath = e.connectedToPath;
        entrancePosition = e.entrancePosition;
        connectedToEntrance = e.connectedToEntrance;
        isOpen = e.isOpen;
        hasLoggedCoasterOpening = e.hasLoggedCoasterOpening;

        if (parkEntityData is BaseCoasterData)
        {
            CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
            CoasterBrick sourceCoasterBrick = e.construction.GetBrick<CoasterBrick>();
            if (coasterBrick != null && sourceCoasterBrick != null)
            {
                // Coaster brick state is copied from the source brick after the construction copy,
                // and only when both bricks exist.
                coasterBrick.CopyForPresim(sourceCoasterBrick);
            }
        }
    }

    public void Dispose()
    {
        if (gameObject != null)
        {
            UnityEngine.Object.Destroy(gameObject);
        }

        if (ParkEntitiesIconMarkerManager.IsActive())
        {
            ParkEntitiesIconMarkerManager.Instance.RemoveParkEntityIconMarker(this);
        }

        EventSystem.Unregister(this, new Type[] { typeof(NatureEvents) });
    }

    public Point PositionInGrid
    {
        get
        {
            return positionInGrid;
        }
        set
        {
            // Negative coordinates are ignored, and the marker anchor is recomputed only when the
            // position really changes.
            if (value.x >= 0 && value.y >= 0 && positionInGrid != value)
            {
                positionInGrid = value;
                UpdateIconMarkerPosition();
            }
        }
    }
    public bool ConnectedToPath
    {
        get
        {
            return connectedToPath;
        }
        set
        {
            connectedToPath = value;
        }
    }
    public bool ConnectedToEntrance
    {
        get
        {
            return connectedToEntrance;
        }
        set
        {
            connectedToEntrance = value;
        }
    }

    public BaseCardData parkEntityData
    {
        get
        {
            return entityData;
        }
        set
        {
            entityData = value;
            Initialize();
        }
    }

    protected void Initialize()
    {
        construction.Initialize(this); //constructObject
        PositionInGrid = new Point(0, 0);
        ConnectedToPath = false;

        // The icon marker is registered only once the entity has a guid.
        if (guid != null)
        {
            ParkEntitiesIconMarkerManager.Instance.AddParkEntityIconMarker(this);
        }
    }

    public int Level
    {
        get
        {
            // Without card data the entity counts as level 1.
            if (entityData != null)
            {
                return entityData.GetLevel();
            }
            else
            {
                return 1;
            }
        }
    }

    public bool MaxCapacity(int level, out int result)
    {
        // Each stat returns false with 0 when the card type does not carry it. For coasters the
        // value comes from the CoasterBrick, whatever level is passed, and that brick has to
        // exist.
        if (this.parkEntityData is CollectiblePEData) 
        {
            return (this.parkEntityData as CollectiblePEData).MaxCapacity(level, out result);
        }
        if (this.parkEntityData is BathroomData) 
        {
            return (this.parkEntityData as BathroomData).MaxCapacity(level, out result);
        }
        if (this.parkEntityData is BaseCoasterData) 
        {
            result = this.construction.GetBrick<CoasterBrick>().MaxCapacity;
            return true;
        }

        result = 0;
        return false;
    }

    public bool Intensity(int level, out int result) 
    {
        if (this.parkEntityData is RideData)
        {
            return (this.parkEntityData as RideData).Intensity(level, out result);
        }
        if (this.parkEntityData is BaseCoasterData)
        {
            result = this.construction.GetBrick<CoasterBrick>().Intensity;
            return true;
        }

        result = 0;
        return false;
    }
    public bool Excitement(int level, out int result)
    {
        if (this.parkEntityData is RideData)
        {
            return (this.parkEntityData as RideData).Excitement(level, out result);
        }
        if (this.parkEntityData is BaseCoasterData)
        {
            result = this.construction.GetBrick<CoasterBrick>().Excitement;
            return true;
        }

        result = 0;
        return false;
    }
    public bool Nausea(int level, out int result)
    {
        if (this.parkEntityData is RideData)
        {
            return (this.parkEntityData as RideData).Nausea(level, out result);
        }
        if (this.parkEntityData is BaseCoasterData)
        {
            result = this.construction.GetBrick<CoasterBrick>().Nausea;
            return true;
        }

        result = 0;
        return false;
    }
    public bool Durability(int level, out int result)
    {
        if (this.parkEntityData is RideData)
        {
            return (this.parkEntityData as RideData).Durability(level, out result);
        }
        if (this.parkEntityData is BaseCoasterData)
        {
            result = this.construction.GetBrick<CoasterBrick>().Durability;
            return true;
        }

        result = 0;
        return false;
    }

    public bool Storage(int level, out int result)
    {
        if (this.parkEntityData is CollectiblePEData)
        {
            return (this.parkEntityData as CollectiblePEData).Storage(level, out result);
        }
        if (this.parkEntityData is BaseCoasterData)
        {
            result = this.construction.GetBrick<CoasterBrick>().Storage;
            return true;
        }

        result = 0;
        return false;
    }

    public bool MaxLength(int level, out int result)
    {
        if (this.parkEntityData is BaseCoasterData)
        {
            result = this.construction.GetBrick<CoasterBrick>().MaxLength;
            return true;
        }

        result = 0;
        return false;
    }

    /* ROTATION */
    public ParkConstants.RotationAngleMultiplier GetRotation()
    {
        return parkEntityRotation;
    }

    public void SetRotation(ParkConstants.RotationAngleMultiplier newRotation)
    {
        parkEntityRotation = newRotation;

        SanitizeRotation();
    }

    public void Rotate()
    {
        parkEntityRotation += 1;

        SanitizeRotation();
    }

    public bool IsRotatedSideways()
    {
        return IsRotatedSideways(parkEntityRotation);
    }

    /// <summary>
    /// Odd multipliers (90 and 270 degrees) swap length and width.
    /// </summary>
    public bool IsRotatedSideways(ParkConstants.RotationAngleMultiplier rotationAngleMultiplier)
    {
        if ((int)rotationAngleMultiplier % 2 == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
    /* END of ROTATION */

    /* SIZING */
    public Point GetCurrentSizing()
    {
        return new Point(GetHorizontalSize(), GetVerticalSize());
    }

    /// <summary>
    /// When not rotated, length runs along x and width along y. For example, length 3 and width 2
    /// at Rotated_90 give a horizontal size of 2 and a vertical size of 3.
    /// </summary>
    public int GetHorizontalSize(ParkConstants.RotationAngleMultiplier rotationAngleMultiplier)
    {
        if (parkEntityData is BaseParkEntityData)
        {
            if (IsRotatedSideways(rotationAngleMultiplier))
            {
                return ((BaseParkEntityData)parkEntityData).width;
            }
            else
            {
                return ((BaseParkEntityData)parkEntityData).length;
            }
        }

        if (parkEntityData is BaseCoasterData)
        {
            CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
            if (coasterBrick != null)
            {
                if (IsRotatedSideways(rotationAngleMultiplier))
                {
                    return coasterBrick.GetCoasterStationData().width;
                }
                else
                {
                    return coasterBrick.GetCoasterStationData().length;
                }
            }
        }

        return 1; // never happens!
    }

    public int GetVerticalSize(ParkConstants.RotationAngleMultiplier rotationAngleMultiplier)
    {
        if (parkEntityData is BaseParkEntityData)
        {
            if (IsRotatedSideways(rotationAngleMultiplier))
            {
                return ((BaseParkEntityData)parkEntityData).length;
            }
            else
            {
                return ((BaseParkEntityData)parkEntityData).width;
            }
        }

        if (parkEntityData is BaseCoasterData)
        {
            CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
            if (coasterBrick != null)
            {
                if (IsRotatedSideways(rotationAngleMultiplier))
                {
                    return coasterBrick.GetCoasterStationData().length;
                }
                else
                {
                    return coasterBrick.GetCoasterStationData().width;
                }
            }
        }

        return 1; // never happens!
    }

    public int GetHorizontalSize()
    {
        return GetHorizontalSize(parkEntityRotation);
    }

    public int GetVerticalSize()
    {
        return GetVerticalSize(parkEntityRotation);
    }

    public bool IsSquare()
    {
        // Coasters never count as square, since only BaseParkEntityData is checked.
        return parkEntityData is BaseParkEntityData && ((BaseParkEntityData)parkEntityData).length == ((BaseParkEntityData)parkEntityData).width;
    }
    /* END of SIZING */

    private void SanitizeRotation()
    {
        // Only values of 4 or more wrap back to 0. For example, Rotate from Rotated_270 gives 4,
        // which becomes Rotated_0.
        if ((int)parkEntityRotation >= 4)
            parkEntityRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
    }

    // Removes the underbuilding world blocks from this entity data.
    public void RemoveUnderbuildingWorldBlocks(World world)
    {
        if (!ShouldHaveUnderbuildingPaths())
        {
            return;
        }

        Point currentSizing = this.GetCurrentSizing();
        for (int horizontalIndex = 0; horizontalIndex < currentSizing.x; horizontalIndex++)
        {
            for (int verticalIndex = 0; verticalIndex < currentSizing.y; verticalIndex++)
            {
                int positionInGridX = this.positionInGrid.x + horizontalIndex;
                int positionInGridY = this.positionInGrid.y + verticalIndex;

                WorldBlock worldBlock = world[positionInGridX, positionInGridY];
                // Only blocks owned by this entity are touched, so blocks of overlapping or
                // neighbouring entities stay as they are.
                if (worldBlock != null && worldBlock.ParkEntity == this)
                {
                    worldBlock.SetAsGrass();
                }
            }
        }
    }

    // Updates the underbuilding world blocks from this entity data (a.k.a. Card),
    // to be set as underbuilding paths if the park entity data has the flag pathTexturedBase set, or as grass blocks otherwise.
    public void UpdateUnderbuildingWorldBlocks(World world)
    {

        if (!ShouldHaveUnderbuildingPaths())
        {
            return;
        }


        bool connected = true;

        // If it's placed by the player and it's not connected, the path should not render
        if (parkEntityData.cardType == CardTypeEnum.Prop && !ConnectedToPath)
        {
            connected = false;
        }

        Point currentSizing = this.GetCurrentSizing();
        for (int horizontalIndex = 0; horizontalIndex < currentSizing.x; horizontalIndex++)
        {
            for (int verticalIndex = 0; verticalIndex < currentSizing.y; verticalIndex++)
            {
                int positionInGridX = this.positionInGrid.x + horizontalIndex;
                int positionInGridY = this.positionInGrid.y + verticalIndex;

                WorldBlock worldBlock = world[positionInGridX, positionInGridY];
                if (worldBlock != null && worldBlock.ParkEntity == this)
                {
                    if (connected)
                    {
                        worldBlock.SetAsUnderbuildingPath();
                    }
                    else
                    {
                        worldBlock.SetAsGrass();
                    }

                    // Iterate solely over wb if it's part of an entity
                    worldBlock.UpdateParkTile(false);
                }
            }
        }
    }

    /* CONNECTION */
    public void CheckConnectionToPath(World world, bool forceUpdate = false, bool applyVisualState = false)
    {
        // Without a world nothing is recalculated, and the previous connection state and
        // entrancePosition are kept.
        if (world == null)
        {
            return;
        }

        // Store the previous value since we're going to update after calculations. Also, if the coaster is incomplete, it's not pointing to any paths, so it's considered not connected automatically.
        bool oldConnectedToPath = ConnectedToPath;
        bool oldConnectedToEntrance = ConnectedToEntrance;

        // Update the connected value
        bool newConnectedToPath = false;
        bool newConnectedToEntrance = false;
        
        // Reset the entrance position or ports WorldBlocks of a coaster.
        entrancePosition = null;

        // Create the pathfinder (needed to calculate entrance).
        Pathfinder pathfinder = new Pathfinder();

        WorldBlock worldEntrance = world.EntranceBlock;

        // Using the size of each park entity, verify if it's connected to the path
        Point currentSizing = GetCurrentSizing();
        for (int horizontalIndex = 0; horizontalIndex < currentSizing.x; horizontalIndex++)
        {
            for (int verticalIndex = 0; verticalIndex < currentSizing.y; verticalIndex++)
            {
                bool tileIsConnectedToPath = false;

                int positionInGridX = positionInGrid.x + horizontalIndex;
                int positionInGridY = positionInGrid.y + verticalIndex;

                WorldBlock worldBlock = world[positionInGridX, positionInGridY];
                if (worldBlock != null && worldBlock.ParkEntity == this)
                {
                    tileIsConnectedToPath = worldBlock.IsConnectedToPath();
                    newConnectedToPath |= tileIsConnectedToPath;

                    // Since it's already confirmed that this entity has at least 1 tile that's connected to a path,
                    // verify if, specifically, the tile currently being tested is connected to the entrance, and:
                    // 1. After being confirmed that this entity tile is connected to the Park entrance,
                    //    it's not necessary to process more blocks that belong to the same entity as well,
                    //    so break the process immediately;
                    // 2. Keep testing if still not positive for entrance connection confirmation.
                    if (tileIsConnectedToPath)
                    {
                        bool tileIsConnectedToEntrance = pathfinder.AreNodesConnectedUsingAStar(worldBlock, worldEntrance);
                        if (tileIsConnectedToEntrance)
                        {
                            // Confirmed connection to the entrance.
                            newConnectedToEntrance = true;
                            
                            // Store the WorldBlock through which this entity is connected to the entrance.
                            entrancePosition = worldBlock;
                            break;
                        }
                    }
                }
            }

            // The break above leaves only the inner loop, so this check ends the outer one.
            if (newConnectedToEntrance)
            {
                // Confirmed that the entity is connected to the entrance, so there's no need to keep checking wb of the entity.
                break;
            }
        }

        // Notify all tiles connected to path, if have been changed
        ConnectedToPath = newConnectedToPath;
        ConnectedToEntrance = newConnectedToEntrance;

        // This fires on every check while the entity is connected, not only when the connection
        // changes.
        if (connectedToEntrance)
        {
            // After calculations, update both the connected status as well as the underbuilding wb paths for each entity.
            entityData.DispatchMissionEvent(MissionActionEnum.ConnectPath, 1);
        }

        // Reset the underbuilding world blocks if the connection to path status changed
        if ((forceUpdate) || (oldConnectedToPath != ConnectedToPath))
        {
            UpdateUnderbuildingWorldBlocks(world);
        }

        // Update the internal "Entrance" dependencies
        if (oldConnectedToEntrance != ConnectedToEntrance)
        {
            CollectableBrick collectableBrick = construction.GetBrick<CollectableBrick>();
            if (collectableBrick != null)
            {
                collectableBrick.EntityAvailabilityStatusChanged(ConnectedToEntrance, true);
            }
            
            if (ParkEntityIdentityHelper.DoesParkEntityInfluenceOthers(this))
            {
                InfluenceSystemEventCommandStruct isCommand = default(InfluenceSystemEventCommandStruct);
                isCommand.parkEntity = this;
                EventSystem.Dispatch(InfluenceSystemEvent.EntityConnectionToEntranceChangedStatus, isCommand);
            }
        }

        if (applyVisualState)
        {
            ApplyVisualState();
            RefreshMarker();
        }
    }
    /* END of CONNECTION */

    // This callback method is called when all the ParkEntityComponents are initialized. The last ParkEntityComponent inside the gameObject is the one that triggers this sequence.
    public void OnParkEntityComponentInitialized(ParkEntityComponent peComponent)
    {
        if (peComponent != null)
        {
            peComponent.InitializeParkEntity(this);
            
            // The visual parent is turned by the rotation angle in degrees about the up axis, and
            // the footprint size already includes the sideways swap.
            visualComponentsParent.transform.Rotate(Vector3.up, ParkConstants.ConvertRotationAngleMultiplierToAngle(parkEntityRotation));

            ParkManager parkManager = ParkManager.currentParkManager;
            if (parkManager != null)
            {
                gameObject.transform.position = parkManager.CalculatePlacementPosition(PositionInGrid, GetCurrentSizing());
            }
            if (parentObject != null)
            {
                // SetParent keeps the world position by default, so the placement set above
                // survives reparenting.
                gameObject.transform.SetParent(parentObject.transform);
            }

            ParkEntitiesIconMarkerManager.Instance.AddParkEntityIconMarker(this);

            // A newly created entity is left in visualizing mode, so its marker stays hidden and
            // its animations stay off until that mode is turned off.
            SetVisualizingMode(true);
            RefreshMarker();

            OnParkEntityCreationDone?.Invoke(this);
        }
        else
        {
            // The callback always fires, with null when no component was found.
            OnParkEntityCreationDone?.Invoke(null);
        }
    }

    // Load the entity from the save game file
    public static void LoadDatafromSaveData(ParkEntitySaveData peSaveData, BaseCardData parkEntityData, World world, GameObject parentObject, Action<ParkEntity> OnParkEntityCreationDone)
    {
        ParkEntity pe = new ParkEntity();
        pe.OnParkEntityCreationDone = OnParkEntityCreationDone;
        pe.parentObject = parentObject;

        // Load relative to base
        pe.parkEntityData = parkEntityData;

        // load relative to the position and rotation
        pe.positionInGrid = peSaveData.positionInGrid;
        pe.SetRotation(peSaveData.rotation);
        pe.UpdateIconMarkerPosition();

        pe.mainColorCardId = peSaveData.mainColorCardId;
        pe.secondaryColorCardId = peSaveData.secondaryColorCardId;
        pe.detailColorCardId = peSaveData.detailColorCardId;


        // Register the ParkEntity with the world grid
        world.AddParkEntityFromSavedData(pe.positionInGrid, pe);

        pe.construction.LoadDatafromSaveData(peSaveData);

        // The saved guid replaces the one made in the constructor, and this happens only after the
        // grid registration and construction load above.
        pe.guid = new Guid(peSaveData.guid);

        // Attempts to get the instance number and name
        if (peSaveData.parkEntityInstanceNumber > ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
        {
            pe.instanceNumber = peSaveData.parkEntityInstanceNumber;
        }
        // Provides backward compatibility with saves that used to store the name instead of the instance number
        else if (peSaveData.parkEntityName != null && peSaveData.parkEntityName.Length > 0)
        {
            // Older saves stored a name such as "Name 3". The text after the last separator is
            // read as the instance number. If it is not a number, the number stays unassigned and
            // the naming manager assigns a new one below.
            String[] parkEntityNameSplits = peSaveData.parkEntityName.Split(PARK_ENTITY_NAME_APPENDIX_SEPARATOR);
            if (parkEntityNameSplits != null && parkEntityNameSplits.Length > 0)
            {
                int instanceNumberParsed;
                if (!Int32.TryParse(parkEntityNameSplits[parkEntityNameSplits.Length - 1], out instanceNumberParsed))
                {
                   instanceNumberParsed = ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
                }

                pe.instanceNumber = instanceNumberParsed;
            }
        }

        // If the instance number is still unassigned here, assign it now
        if (pe.instanceNumber == ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
        {
            ParkEntityNamingManager.Instance.SetParkEntityInstanceNumber(pe);
        }
        // Otherwise, just set the name
        else
        {
            pe.SetParkEntityName();
        }

        if (pe.parkEntityData.cardType == CardTypeEnum.BYO)
        {
            // A loaded BYO coaster always starts closed until the player confirms its station
            // again.
            pe.IsOpen = false;
        }

        ParkEntityComponent.LoadAndGetParkEntityGameObjectFromPrefab(parkEntityData, pe);
    }

    // Create a new entity instace to be placed by the player, note that the accuteal gameObject instantiate in the scene it's done automatically by the ParkManager object
    public static void CreateParkEntity(BaseCardData parkEntityData, Action<ParkEntity> OnParkEntityCreationDone)
    {
        ParkEntity pe = new ParkEntity();

        // Set the win card object
        pe.parkEntityData = parkEntityData;

        pe.OnParkEntityCreationDone = OnParkEntityCreationDone;

        pe.SetParkEntityName();

        ParkEntityComponent.LoadAndGetParkEntityGameObjectFromPrefab(parkEntityData, pe);
    }

    // Starts the color variation mode
    public void StartColorVariationMode()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            comp.CreateColorMovingArrows();

            // create the dummy detection tile array of the bottom side of the RCT area
            Point currentSizing = this.GetCurrentSizing();
            // Every footprint tile starts out marked as free, x columns by y rows.
            bool[][] safeTileArray = new bool[currentSizing.x][];
            for (int horizontalIndex = 0; horizontalIndex < currentSizing.x; horizontalIndex++)
            {
                safeTileArray[horizontalIndex] = new bool[currentSizing.y];
                for (int verticalIndex = 0; verticalIndex < currentSizing.y; verticalIndex++)
                {
                    safeTileArray[horizontalIndex][verticalIndex] = true;
                }
            }

            // update the tile mesh
            comp.CreateOrUpdateColorModeTiles(safeTileArray);
        }
    }
    
    // Exits the color variation mode
    public void ExitColorVariationMode()
    {
        if (gameObject != null)
        {
            ParkEntityComponent comp = this.gameObject.GetComponent<ParkEntityComponent>();
            comp.DestroyColorMovingArrows();
            comp.DestroyMovingTiles();
        }
    }

    //Indicate that we started editing a park entity, i.e. making it possible to move it across the park. It shows the movement arros and the free tile indicators dynamically
    public void StartedEditing()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            comp.CreateMovingArrows();

            // create the dummy detection tile array of the bottom side of the RCT area
            Point currentSizing = this.GetCurrentSizing();
            bool[][] safeTileArray = new bool[currentSizing.x][];
            for (int horizontalIndex = 0; horizontalIndex < currentSizing.x; horizontalIndex++)
            {
                safeTileArray[horizontalIndex] = new bool[currentSizing.y];
                for (int verticalIndex = 0; verticalIndex < currentSizing.y; verticalIndex++)
                {
                    safeTileArray[horizontalIndex][verticalIndex] = true;
                }
            }

            // If it's a coaster, create the mask for pathfinding tiles, since they can only exist outside the center tiles.

            bool[][] coasterSafeTileArray = new bool[0][];

            if (entityData is BYOCoasterData)
            {
                // Side pathfinding tiles dimensions
                int sidePathfindingTileArrayWidth = currentSizing.x <= currentSizing.y ? currentSizing.y + 4 : currentSizing.x + 4;
                int sidePathfindingTileArrayHeight = currentSizing.x <= currentSizing.y ? currentSizing.x + 2 : currentSizing.y + 2;

                // Array creation
                if (currentSizing.x > currentSizing.y)
                {
                    // Horizontal side pathfinding tiles
                    coasterSafeTileArray = new bool[sidePathfindingTileArrayWidth][];

                    // Top row
                    coasterSafeTileArray[0] = new bool[sidePathfindingTileArrayHeight];
                    for (int i = 0; i < currentSizing.y + 2; ++i)
                    {
                        coasterSafeTileArray[0][i] = true;
                    }

                    // Second top row
                    coasterSafeTileArray[1] = new bool[currentSizing.y + 2];
                    for (int i = 0; i < currentSizing.y + 2; i++)
                    {
                        coasterSafeTileArray[1][i] = true;
                    }

                    // Middle
                    for (int horizontalIndex = 2; horizontalIndex < coasterSafeTileArray.Length - 2; horizontalIndex++)
                    {
                        coasterSafeTileArray[horizontalIndex] = new bool[2];
                        for (int verticalIndex = 0; verticalIndex < coasterSafeTileArray[horizontalIndex].Length; verticalIndex++)
                        {
                            coasterSafeTileArray[horizontalIndex][verticalIndex] = true;
                        }
                    }

                    // Second bottom row
                    coasterSafeTileArray[coasterSafeTileArray.Length - 2] = new bool[currentSizing.y + 2];
                    for (int i = 0; i < currentSizing.y + 2; ++i)
                    {
                        coasterSafeTileArray[coasterSafeTileArray.Length - 2][i] = true;
                    }

                    // Bottom row
                    coasterSafeTileArray[coasterSafeTileArray.Length - 1] = new bool[currentSizing.y + 2];
                    for (int i = 0; i < currentSizing.y + 2; ++i)
                    {
                        coasterSafeTileArray[coasterSafeTileArray.Length - 1][i] = true;
                    }
                }
                else
                {
                    // Vertical side pathfinding tiles
                    coasterSafeTileArray = new bool[currentSizing.x + 2][];

                    // Left column
                    coasterSafeTileArray[0] = new bool[currentSizing.y + 4];
                    for (int i = 0; i < coasterSafeTileArray[0].Length; ++i)
                    {
                        coasterSafeTileArray[0][i] = true;
                    }

                    // Horizontal Middle column
                    for (int horizontalIndex = 1; horizontalIndex < coasterSafeTileArray.Length - 1; horizontalIndex++)
                    {
                        coasterSafeTileArray[horizontalIndex] = new bool[4];
                        for (int verticalIndex = 0; verticalIndex < coasterSafeTileArray[horizontalIndex].Length; verticalIndex++)
                        {
                            coasterSafeTileArray[horizontalIndex][verticalIndex] = true;
                        }
                    }

                    // Right column
                    coasterSafeTileArray[coasterSafeTileArray.Length - 1] = new bool[currentSizing.y + 4];
                    for (int i = 0; i < coasterSafeTileArray[coasterSafeTileArray.Length - 1].Length; ++i)
                    {
                        coasterSafeTileArray[coasterSafeTileArray.Length - 1][i] = true;
                    }
                }
            }
            
            // update the tile mesh
            comp.CreateOrUpdateMovingTiles(safeTileArray, coasterSafeTileArray);

            // Show influence tiles if applicable
            if (ParkEntityIdentityHelper.DoesParkEntityDataInfluenceOthers(entityData))
            {
                comp.ShowAreaOfInfluenceTiles();
            }


            // Add the spinning effects around
            SetVisualizingMode(true);
        }
    }

    // Indicate that the editing action was cancelled, revert all editing actions that's happened
    public void CancelledEditing(World world)
    {
        if (gameObject != null)
        {
            // Forced so that the underbuilding tiles are redrawn at the current position even if
            // connectivity did not change.
            CheckConnectionToPath(world, true /* forceUpdate */, false);

            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            comp.DestroyMovingArrows();
            comp.DestroyMovingTiles();
            comp.HideRadiusOfInfluenceTiles();

            // Remove the spinning effects around
            SetVisualizingMode(false);
        }
    }

    // Indicate that the editing action was confirmed, applye all editing actions that's happened
    public void ConfirmedEdition(World world)
    {
        // Sets the instance number of this entity, if it has not been set yet.
        ParkEntityNamingManager.Instance.SetParkEntityInstanceNumber(this);

        if (gameObject != null)
        {
            CheckConnectionToPath(world, true /* forceUpdate */, false);

            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            comp.DestroyMovingArrows();
            comp.DestroyMovingTiles();
            comp.HideRadiusOfInfluenceTiles();

            // Update and reset position of marker since its relative to the entity position
            UpdateIconMarkerPosition();

            // Remove the spinning effects around
            SetVisualizingMode(false);
        }
    }

    // Tells the ParkEntityComponent that the entire entity has been moved to a new position, passing the new available tiles as argument
    public void ParkEntityMoved(bool[][] availableTiles, bool[][] coasterSafeTiles)
    {
        if (gameObject != null)
        {
            gameObject.GetComponent<ParkEntityComponent>().CreateOrUpdateMovingTiles(availableTiles, coasterSafeTiles);
        }
    }

    /* Cost */
    public float GetDefaultTotalValue()
    {
        return GetPlacingCost() + GetTotalUpgradeCost();
    }

    public int GetPlacingCost()
    {
        if (parkEntityData is BaseCoasterData)
        {
            return ((BaseCoasterData)parkEntityData).placingCost;

        }
        else if (parkEntityData is BaseParkEntityData)
        {
            return ((BaseParkEntityData)parkEntityData).placingCost;
        }

        return 0;
    }

    private int GetPlacingLimitation()
    {
        // Retrieve the nest limit placing level aray
        int[] placingLimitationLevelArray = null;
        if (this.parkEntityData is BaseCoasterData)
        {
            placingLimitationLevelArray = ((BaseCoasterData)parkEntityData).placingLimitation;

        }
        else if (parkEntityData is BaseParkEntityData)
        {
            placingLimitationLevelArray = ((BaseParkEntityData)parkEntityData).placingLimitation;
        }

        // Test if the retrieved array is valid
        if (placingLimitationLevelArray != null && placingLimitationLevelArray.Length > 0)
        {
            // Test if the entity level is within the limits of the array
            int placingLimitationLevelArrayIndex = Math.Max(0, Math.Min(this.parkEntityData.GetLevel() - 1, placingLimitationLevelArray.Length - 1));

            return placingLimitationLevelArray[placingLimitationLevelArrayIndex];
        }

        return 0;
    }

    private int GetPlacingNumber()
    {
        if (ParkManager.currentPark)
        {
            // Counts every placed entity in the current park that shares this card's
            // identificationName.
            return ParkManager.currentPark.GetParkEntitiesById(this.parkEntityData.identificationName).Count;
        }

        return 0;
    }

    public int GetRefundAmount()
    {
        // Rounds up, so a placing cost of 15 refunds 8.
        return Mathf.CeilToInt(GetPlacingCost() * 0.5f);
    }

    public float TotalInstanceValue { get; set; }

    public float GetTotalUpgradeCost()
    {
        if (this.Level <= 1)
        {
            return 0;
        }

        float cost = 0f;
        // Adds one merge cost per level gained. For example, level 3 adds GetCostToMerge(1) +
        // GetCostToMerge(2). Level 1 or lower adds nothing.
        for (int levelIndex = 2; levelIndex <= this.Level; ++levelIndex)
        {
            cost += this.parkEntityData.GetCostToMerge(levelIndex - 1);
        }

        return cost;
    }
    /* End of Cost */

    /* Markers */

    private void HideMarker()
    {
        // Will only hide markers based on which screen is currently rendered. 
        // No UI view === render in loading screen == in scene restaurant. IMPORTANT, note that this is a very rare situation!
        bool markerIsBehind = !Copper.Module.ViewManagerSystem.ViewManager.Instance.IsActiveView(ViewID.NO_VIEW);
        ParkEntitiesIconMarkerManager.Instance.HideParkEntityIconMarker(this, markerIsBehind);
    }


    public void RefreshMarker()
    {
        // Markers are not touched while editing or visualizing, or before the entity's component
        // exists.
        if (isEditingOrVisualizing || gameObject == null || gameObject.GetComponent<ParkEntityComponent>() == null)
        {
            return;
        }

        // Hide Marker
        if (parkEntityData.cardType == CardTypeEnum.Prop)
        {
            ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(this, ParkEntityIconMarker.Marker.None);
            return;
        }

        // States of the park entity
        ParkEntityIconMarker.Marker marker = ParkEntityIconMarker.Marker.None;

        bool isBroken = false;
        BreakableBrick breakableBrick = this.construction.GetBrick<BreakableBrick>();
        if (breakableBrick != null)
        {
            isBroken = breakableBrick.IsBroken;
        }

        CollectableBrick.CollectStatus fillStatus = CollectableBrick.CollectStatus.NotCollectable;
        CollectableBrick collectableBrick = this.construction.GetBrick<CollectableBrick>();
        if (collectableBrick != null)
        {
            fillStatus = collectableBrick.IsFilledToCollect();
        }

        // Priority: broken, then not open, then disconnected, then full, then collectable. Only
        // the first state that matches is shown.
        if (isBroken)
        {
            marker = ParkEntityIconMarker.Marker.Broken;
        }
        else if (!IsOpen)
        {
            marker = ParkEntityIconMarker.Marker.NotOpen;
        }
        else if (!ConnectedToEntrance)
        {
            marker = ParkEntityIconMarker.Marker.Disconnected;
        }
        else if (fillStatus == CollectableBrick.CollectStatus.Full)
        {
            marker = ParkEntityIconMarker.Marker.CollectFull;
        }
        else if (fillStatus == CollectableBrick.CollectStatus.Collectable)
        {
            marker = ParkEntityIconMarker.Marker.Collect;
        }

        ParkEntitiesIconMarkerManager.Instance.UpdateAndShowParkEntityIconMarker(this, marker);
    }

    // Sets whether the entity is being edited or visualized, and applies the matching visual state
    public void SetVisualizingMode(bool visualizingMode = true)
    {
        isEditingOrVisualizing = visualizingMode;
        ApplyVisualState();
        if (visualizingMode == false)
        {
            RefreshMarker();
        }
    }

    public void ApplyVisualState()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            var coaster = construction.GetBrick<CoasterBrick>();
            // Hide while editing
            if (isEditingOrVisualizing)
            {
                HideMarker();
                comp.SetBrokenVFX(false);
                comp.SetExtrasInRideEnabled(false);
                comp.SetAnimationEnabled(false);
                comp.SetLightingAnimationEnabled(false);

                if (coaster != null)
                {
                    coaster.SetTrainPaused(true);
                }
            }
            // Otherwise, restore the correct control variations
            else
            {
                bool isBroken = false;
                BreakableBrick breakableBrick = this.construction.GetBrick<BreakableBrick>();
                if (breakableBrick != null)
                {
                    isBroken = breakableBrick.IsBroken;
                }

                bool isConnected = ShouldBeAnimated();

                comp.SetBrokenVFX(isBroken);
                comp.SetExtrasInRideEnabled(isConnected);
                comp.SetAnimationEnabled(isConnected);
                comp.SetLightingAnimationEnabled(isConnected);

                if (coaster != null)
                {
                    coaster.SetTrainPaused(!isConnected);
                }
            }
        }
    }

    private void UpdateIconMarkerPosition()
    {
        // Needs ParkManager.currentParkManager to be set, because the PositionInGrid setter and
        // loading both reach this method.
        int parkSideCount = ParkManager.currentParkManager.GetWorld().WorldSize;
        // The grid is centred on the world origin, and the anchor is the centre of the footprint.
        // For example, with WorldSize 20, grid position (4,6) and size 2x3, x = (4 - 10 + 1) * 10
        // = -50 and z = (6 - 10 + 1.5) * 10 = -25.
        float sizeX = ((positionInGrid.x - (parkSideCount / 2f)) + (GetHorizontalSize() / 2f)) * ParkConstants.PARK_TILE_SIZE;
        float sizeZ = ((positionInGrid.y - (parkSideCount / 2f)) + (GetVerticalSize() / 2f)) * ParkConstants.PARK_TILE_SIZE;
        iconMarkerPositionAnchor = new Vector3(sizeX, 0, sizeZ);
    }

    public Vector3 GetPositionForIconMarker()
    {
        return iconMarkerPositionAnchor;
    }
    /* End of Markers */

    public void LogOpeningMetric()
    {
        if (IsOpen && hasLoggedCoasterOpening == false)
        {
            // The flag is set before sending, so the event goes out only once. The copy
            // constructor carries the flag over.
            hasLoggedCoasterOpening = true; //Make sure there's no duplicate

            SpecialtyPiecesContainer piecesContainer = this.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
            int specialInsertCount = piecesContainer.Pieces.Count;
            AnalyticsWrapper.SendEvent(
                AnalyticsConstants.CoasterCompletedEventName,
                new System.Collections.Generic.Dictionary<string, object>
                {
                    {"coasterType", this.parkEntityData.identificationName},
                    {"numberOfSpecialInsert", specialInsertCount}
                }
            );
        }
    }

    private bool ShouldHaveUnderbuildingPaths()
    {
        // BYO coasters take the path-textured flag from their station data, so they need a
        // CoasterBrick to qualify.
        return (this.parkEntityData is BaseParkEntityData && ((BaseParkEntityData)this.parkEntityData).pathTexturedBase) ||
            (this.parkEntityData is BYOCoasterData && this.construction.GetBrick<CoasterBrick>() != null && this.construction.GetBrick<CoasterBrick>().GetCoasterStationData().pathTexturedBase);
    }

    // Game Event Callback Methods

    public void HandleEvent(System.IComparable gameEvent, System.Object data)
    {
        if (gameEvent is NatureEvents)
        {
            switch ((NatureEvents)gameEvent)
            {
                case NatureEvents.DayNightTimeChanged:
                    // The night lights only update when the entity has a game object.
                    if (gameObject != null)
                        CoroutineRunner.RunCoroutine(gameObject.GetComponent<ParkEntityComponent>().SetNightLightsState());

                    break;
            }
        }
    }

    #region FX Management

    // playing placed vfx
    public void PlayPlacedVFX()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            comp.PlayPlacedVFX();
        }
    }

    // playing collect vfx
    public void PlayCollectVFX()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            comp.PlayCollectVFX();
        }
    }

    // playing upgrade vfx
    public void PlayUpgradeVFX()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            comp.PlayUpgradeVFX();
        }
    }
    #endregion // FX Management

    //Load decorations
    public void ApplyCurrentColorData()
    {
        ApplyCurrentColorDataToPart();
    }

    //Load decorations
    public void ApplyCurrentColorDataToPart(GameObject part = null)
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            if (comp != null)
            {
                comp.ApplyCurrentColors(part);
            }
        }
    }
    //Load decorations
    public void ApplyLoadedColorData()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            if (comp != null)
            {
                comp.ApplyLoadedColors();
            }
        }
    }

    //Load decorations
    public void InitializeTrackDefaultColors()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            if (comp != null)
            {
                comp.InitializeTrackDefaultColors();
            }
        }
    }
    //Load decorations
    public void InitializeTrainDefaultColors()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            if (comp != null)
            {
                comp.InitializeTrainDefaultColors();
            }
        }
    }

    public void InitializeStationDefaultColors()
    {
        if (gameObject != null)
        {
            var comp = this.gameObject.GetComponent<ParkEntityComponent>();
            if (comp != null)
            {
                comp.InitializeMainDefaultColors();
            }
        }
    }

    public void SetParkEntityName()
    {
        if (instanceNumber != ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
        {
            //Format the string using the instance number
            parkEntityName = Localization.Instance.GetLocalizedString(entityData.locNameId) + ParkEntity.PARK_ENTITY_NAME_APPENDIX_SEPARATOR + instanceNumber;
        }
        else
        {
            parkEntityName = Localization.Instance.GetLocalizedString(entityData.locNameId);
        }
    }

    /*
     * This method decides if the entiy should playl animation
     */
    public bool ShouldBeAnimated()
    {
        bool broken = false;
        BreakableBrick breakableBrick = this.construction.GetBrick<BreakableBrick>();
        if (breakableBrick != null)
        {
            broken = breakableBrick.IsBroken;
        }

        bool isProp = false;
        if (this.parkEntityData != null)
        {
            isProp = this.parkEntityData.cardType == CardTypeEnum.Prop;
        }

        bool isOpen = true;
        CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
        if (coasterBrick != null)
        {
            isOpen = IsOpen;
        }

        // Props always animate, even when broken or disconnected. Entities without a CoasterBrick
        // ignore the open flag.
        return isProp || (!broken && ConnectedToEntrance && isOpen);
    }
}
