/*
 * Drives in-park editing: placing new entities from a card or by dragging, moving, rotating,
 * confirming, cancelling and deleting existing ones, painting paths and fences in terraform mode,
 * swapping decorations, and loading saved entities. Game, editor, terraform, coaster and UI events
 * arrive through HandleEvent and flip a set of mode flags. The touch handlers read those flags to
 * decide whether a touch moves the selected entity, paints tiles, or selects, collects from or
 * repairs what was touched. The selected entity lives in currentParkEntity with its current and
 * pre-edit grid position and rotation and the validity and safety of its spot; confirm, cancel and
 * delete finish by dispatching NormalGameState, which clears all of it, except when confirm hands
 * a coaster over to the coaster builder. Grid and world coordinates convert with 10-unit tiles,
 * the grid's middle index sitting at world coordinate zero, and touch handlers are attached only
 * after ParkEntered and detached in Dispose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Evrivik.RCTM;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;
using Copper;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Influence;
using Copper.Utils;

/// <summary>
/// Registers itself as an event observer in its constructor; a single instance holds all editing
/// state for the current world, so it must be disposed before a new one is made for another world.
/// </summary>
public class ParkEditor : IEventObserver
{
    private const float DIST_OFF_GROUND = 0.5f;
    /// <summary>
    /// Height in world units the entity's models are tweened up to while being dragged; the release
    /// and confirm paths tween them back to 0.
    /// </summary>
    private const float DIST_OFF_GROUND_MOVING = 5f;
    /// <summary>
    /// Duration in seconds shared by the lift, drop, snap and rotation tweens.
    /// </summary>
    private const float TWEEN_TIME = 0.15f;
    private const Ease TWEEN_TYPE = Ease.OutSine;

    /// <summary>
    /// Handle of the running connection-check coroutine, kept so StopCheckParkEntitiesConnections
    /// can cancel it; null when none is running.
    /// </summary>
    private System.Collections.IEnumerator checkParkEntitiesConnectionsCoroutine = null;
    private ParkExpansionManager parkExpansionManager;

    private GameObject parkEntitiesParent;
    /// <summary>
    /// Result of the last occupancy check for the selected entity's grid spot; ParkEditorView
    /// receives it, and CheckForValidityChange re-sends it only when it or isSafePlacement changes.
    /// </summary>
    private bool isValidPlacement = false;
    /// <summary>
    /// Extra safe-tile check that only BYOCoasterData entities run; every other entity counts as
    /// safe.
    /// </summary>
    private bool isSafePlacement = false;
    /// <summary>
    /// Set while a touch has grabbed the selected entity; while true, drags move the entity instead
    /// of painting and the end of the touch snaps it to the grid.
    /// </summary>
    private bool movingParkEntity = false;
    /// <summary>
    /// False while the selected entity is a new, not-yet-bought one; true while it already stands
    /// in the park. Decides whether confirm charges currency, whether cancel disposes or restores,
    /// and whether the park change requests a server save.
    /// </summary>
    private bool editingExistingParkEntity = false;

    private World worldObject;
    private ParkEntity currentParkEntity = null;
    /// <summary>
    /// Grid position and rotation the entity had when editing began; cancel restores them, and
    /// delete and confirm use them to take the old footprint out of the world.
    /// </summary>
    private Point beforeEditGridPosition;
    private ParkConstants.RotationAngleMultiplier beforeEditRotation;
    /// <summary>
    /// Grid position at the start of the current drag; whole-tile drag offsets are added to it.
    /// </summary>
    private Point startingPEGridPosition;
    /// <summary>
    /// Grid index of the footprint's lowest x and lowest y tile; the footprint spans from here up
    /// to this point plus sizing minus one on each axis.
    /// </summary>
    private Point currentGridPosition;
    /// <summary>
    /// Drag offset in whole tiles from startingPEGridPosition; compared on each drag event so the
    /// grid and occupancy work reruns only when the rounded offset changes.
    /// </summary>
    private Point currentGridDist;

    /// <summary>
    /// Ground point in world space where the current drag started.
    /// </summary>
    private Vector3 peMoveInputStartPosition;
    /// <summary>
    /// Offset from the touch point to the entity's transform, added back during the drag so the
    /// entity keeps its place relative to the finger instead of jumping under it.
    /// </summary>
    private Vector3 currentDistanceBetweenPEAndInput;
    /// <summary>
    /// Last DOTween tween started on the entity; Dispose kills it if still set.
    /// </summary>
    private Tweener peTween = null;

    /// <summary>
    /// Mode flags set from HandleEvent; the tap, hold, screen-input and drag handlers read them to
    /// decide what a touch does, and ResetAllFlagsAndReferences clears all of them.
    /// </summary>
    private bool inBuildMenu = false;
    private bool inConstructionMode = false;
    private bool inCoasterBuilderMode = false;
    private bool inColorVariationMode = false;
    private bool inTerraformMode = false;
    private bool inDrawPathMode = false;
    private bool inDrawFenceMode = false;
    /// <summary>
    /// Set when a touch starts in path or fence mode, so drag events keep painting until the touch
    /// ends.
    /// </summary>
    private bool currentlyPaintingPath = false;
    private bool currentlyPaintingFence = false;
    /// <summary>
    /// While true, touches in terraform mode don't paint; CameraToggleOn sets it and the paint and
    /// fence toggles clear it.
    /// </summary>
    private bool paintingLocked = true;
    /// <summary>
    /// Texture the path brush writes: Path adds blocks to the path network and Grass takes them
    /// out.
    /// </summary>
    private ParkConstants.TileTextureType textureToPaint = ParkConstants.TileTextureType.Path;
    /// <summary>
    /// Fence type the fence brush writes; Fence.NO_FENCE is chosen when the toggle carries no
    /// payload.
    /// </summary>
    private int fenceIDToPaint;

    /// <summary>
    /// Once set, HandleEvent ignores every further event.
    /// </summary>
    private bool isReloadingOrQuitting = false;

    /// <summary>
    /// Screen position and build type stored by StartBuildParkEntity for the asynchronous
    /// OnCreateParkEntityDone callback to read.
    /// </summary>
    private Vector2 buildParkEntityPosition;
    /// <summary>
    /// Decoration being replaced while its replacement is created asynchronously;
    /// OnCreateSwappedEntityDone clears it.
    /// </summary>
    private ParkEntity parkEntityToSwap;

    /// <summary>
    /// True while LoadParkEntities is running.
    /// </summary>
    public bool isLoadingParkEntities = false;
    /// <summary>
    /// Gate set from outside this class; LoadCoasterTracks waits a frame at a time until it becomes
    /// true before loading tracks.
    /// </summary>
    public bool shouldLoadCoasterTracks = false;
    /// <summary>
    /// Whether loaded entities get their collectable price reset; true only when the database flag
    /// is on and the saved game comes from an older game version.
    /// </summary>
    private bool shouldResetDefaultPrice = false;
    /// <summary>
    /// Incremented by every load callback, failed ones included, so LoadParkEntities can wait until
    /// every load it started has reported back.
    /// </summary>
    private int loadedParkEntitiesCount = 0;

    /// <summary>
    /// Blocks that became path or stopped being path during the current terraform session; handed
    /// to the pathfinding and influence updates and cleared when terraform mode is cancelled.
    /// </summary>
    public List<WorldBlock> addedPaths = new List<WorldBlock>();
    public List<WorldBlock> removedPaths = new List<WorldBlock>();

    private CoasterEditor coasterEditor = new CoasterEditor();
    /// <summary>
    /// Coasters found while loading; their tracks load only after every other entity exists.
    /// </summary>
    private List<ParkEntity> coastersToLoad = new List<ParkEntity>();

    /// <summary>
    /// The same array goes to Register and Unregister, so the observer is attached to and detached
    /// from exactly these event types.
    /// </summary>
    readonly System.Type[] eventsToListen = new System.Type[] {
        typeof(GameStateEvent),
        typeof(ParkEditorEvent),
        typeof(TerraformEditorEvent),
        typeof(CoasterBuildingEvent),
        typeof(UIEvent),
        typeof(ApplicationStateEvent),
    };

    /// <summary>
    /// How the pending build was started: FromButton clamps the spawn spot into the grid and
    /// Dragging starts a move at once; None means no build is pending.
    /// </summary>
    private enum ParkEntityBuildType
    {
        FromButton,
        Dragging,
        None
    }

    private ParkEntityBuildType buildParkEntityType = ParkEntityBuildType.None;

    /// <summary>
    /// Only game events are subscribed here; touch input is attached later, on ParkEntered.
    /// </summary>
    public ParkEditor(World worldObject)
    {
        this.worldObject = worldObject;
        parkExpansionManager = new ParkExpansionManager(worldObject);

        EventSystem.Register(this, eventsToListen);

        textureToPaint = ParkConstants.TileTextureType.Path;
        fenceIDToPaint = Fence.NO_FENCE;
    }

    /// <summary>
    /// Created on first access as an empty root GameObject under which placed entities are
    /// parented.
    /// </summary>
    private GameObject ParkEntitiesParent
    {
        get
        {
            if (parkEntitiesParent == null)
            {
                parkEntitiesParent = new GameObject("ParkEntities");
            }
            return parkEntitiesParent;
        }
        set
        {
            parkEntitiesParent = value;
        }
    }

    /// <summary>
    /// Detaches from events and input first so no handler runs on half-cleared state, then releases
    /// the collaborators. Setting ParkEntitiesParent to null only drops the reference; the
    /// GameObject itself isn't destroyed here.
    /// </summary>
    public void Dispose()
    {
        EventSystem.Unregister(this, eventsToListen);
        UnregisterInputEvents();
        InfluenceSystem.Instance.Dispose();
        currentParkEntity = null;
        worldObject = null;
        ParkEntitiesParent = null;
        coasterEditor.Dispose();
        coasterEditor = null;
        if (peTween != null)
        {
            peTween.Kill();
            peTween = null;
        }
        if (parkExpansionManager != null)
        {
            parkExpansionManager.Dispose();
            parkExpansionManager = null;
        }
    }

    /// <summary>
    /// Adding the same handler twice makes it fire twice per input, so each call needs a matching
    /// UnregisterInputEvents before it is repeated; HeatmapsState and QuitHeatmapsState pair them
    /// that way.
    /// </summary>
    private void RegisterInputEvents()
    {
        InputSystem.onScreenInput += OnScreenInputHandler;
        InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
        InputSystem.onTap += OnTapHandler;
        InputSystem.onHold += OnHoldHandler;
        InputSystem.onDrag += OnDragHandler;
    }

    private void UnregisterInputEvents()
    {
        InputSystem.onScreenInput -= OnScreenInputHandler;
        InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
        InputSystem.onTap -= OnTapHandler;
        InputSystem.onHold -= OnHoldHandler;
        InputSystem.onDrag -= OnDragHandler;
    }

    /// <summary>
    /// Restarts rather than stacks: any running check is stopped before a new one starts.
    /// </summary>
    private void StartCheckParkEntitiesConnections()
    {
        StopCheckParkEntitiesConnections();
        checkParkEntitiesConnectionsCoroutine = CheckParkEntitiesConnections();
        CoroutineRunner.RunCoroutine(checkParkEntitiesConnectionsCoroutine);
    }

    private void StopCheckParkEntitiesConnections()
    {
        if (checkParkEntitiesConnectionsCoroutine != null)
        {
            CoroutineRunner.StopCoroutine(checkParkEntitiesConnectionsCoroutine);
            checkParkEntitiesConnectionsCoroutine = null;
        }
    }

    /// <summary>
    /// Takes one snapshot of the park's entity list and rechecks one entity every 0.2 seconds, so
    /// 50 entities take about 10 seconds; entities added after the start aren't in the snapshot.
    /// </summary>
    private IEnumerator CheckParkEntitiesConnections()
    {
        List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
        WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.2F);
        int parkEntitiesCount = parkEntities.Count;
        for (int i = 0; i < parkEntitiesCount; i++)
        {
            parkEntities[i].CheckConnectionToPath(worldObject, true, true);
            yield return waitForSecondsInstance;
        }
    }

    /// <summary>
    /// Entry point for every subscribed event; data carries the event's payload, whose type each
    /// case checks or casts itself.
    /// </summary>
    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (isReloadingOrQuitting)
        {
            return;
        }

        if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent)gameEvent)
            {
                // Views needed inside the park are added while it is being entered; input waits
                // for ParkEntered.
                case GameStateEvent.ParkBeingEntered:
                    ViewManager viewManager = ViewManager.Instance;
                    viewManager.AddView(ViewID.MainHUDView, null);
                    viewManager.AddView(ViewID.ADVANCED_UI_VIEW_ID, null);
                    viewManager.AddView(ViewID.HORIZONTAL_CARDS_MENU_VIEW_ID, null);
                    viewManager.AddView(ViewID.NOTIFICATIONS_VIEW_ID, null);
                    viewManager.AddView(ViewID.HEATMAPS_VIEW_ID, null);
                    viewManager.AddView(ViewID.ParkEntitiesIconMarkersView, null);
                    viewManager.AddView(ViewID.ThoughtBubblesView, null);
                    break;
                case GameStateEvent.ParkEntered:
                    RegisterInputEvents();
                    break;

                // Confirm, cancel, delete and terraform exit each dispatch NormalGameState, so
                // this is where their mode flags and selection end up cleared.
                case GameStateEvent.NormalGameState:
                    ResetAllFlagsAndReferences();
                    break;

                // Terraform starts in path-painting mode with painting unlocked and the path
                // texture chosen; any selected entity is unselected first.
                case GameStateEvent.TerraformEditorState:
                    UnselectCurrentParkEntity();
                    inTerraformMode = true;
                    inDrawPathMode = true;
                    paintingLocked = false;
                    inDrawFenceMode = false;
                    textureToPaint = ParkConstants.TileTextureType.Path;
                    ViewManager.Instance.AddView(ViewID.TerraformToolSelectionView, null);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathStart);
                    break;

                // Input is detached so touches can't select or move entities while the heatmap
                // shows; expansions and surroundings take the heatmap view's tint until
                // QuitHeatmapsState.
                case GameStateEvent.HeatmapsState:
                    UnregisterInputEvents();
                    currentParkEntity = null;
                    Color tintingColor = HeatmapsView.GetViewTintingColor();
                    parkExpansionManager.TintParkExpansions(tintingColor);
                    ParkManager.currentPark.TintParkSurroundings(tintingColor);
                    break;

                case GameStateEvent.QuitHeatmapsState:
                    // Re-attaches input and removes the tint, undoing HeatmapsState, and puts the
                    // heatmaps view back.
                    RegisterInputEvents();
                    parkExpansionManager.RemoveParkExpansionsTint();
                    ParkManager.currentPark.RemoveParkSurroundingsTint();
                    ViewManager.Instance.AddView(ViewID.HEATMAPS_VIEW_ID, null);
                    break;

                case GameStateEvent.CoasterBuildingState:
                    // Expansions and surroundings take the coaster building view's tint;
                    // QuitCoasterBuildingState removes it and resets every flag.
                    Color coasterBuilderTintingColor = CoasterBuildingView.GetViewTintingColor();
                    parkExpansionManager.TintParkExpansions(coasterBuilderTintingColor);
                    ParkManager.currentPark.TintParkSurroundings(coasterBuilderTintingColor);
                    break;

                case GameStateEvent.QuitCoasterBuildingState:
                    ResetAllFlagsAndReferences();
                    parkExpansionManager.RemoveParkExpansionsTint();
                    ParkManager.currentPark.RemoveParkSurroundingsTint();
                    break;

                case GameStateEvent.OpenParkEditorHUDView:
                    OpenParkEditorHUDView();
                    break;

                case GameStateEvent.CheckParkEntitiesConnections:
                    StartCheckParkEntitiesConnections();
                    break;

                // Leaves coaster builder mode or closes the entrance info panel before setting
                // isReloadingOrQuitting; from then on this observer drops every event.
                case GameStateEvent.ReloadParkRequested:
                    if (inCoasterBuilderMode)
                    {
                        coasterEditor.ExitCoasterBuilderMode();
                    }
                    else if (ViewManager.Instance.IsActiveView(ViewID.PARK_ENTRANCE_INFO_VIEW_ID))
                    {
                        ViewManager.Instance.RemoveView(ViewID.PARK_ENTRANCE_INFO_VIEW_ID);
                    }
                    isReloadingOrQuitting = true;
                    EventSystem.Dispatch(GameStateEvent.ShouldReloadPark);
                    break;

                case GameStateEvent.ParkLoading:
                    break;

                case GameStateEvent.ColorVariationState:
                    inColorVariationMode = true;
                    break;
                case GameStateEvent.QuitColorVariationState:
                    inColorVariationMode = false;
                    break;
            }
        }
        else if (gameEvent is ApplicationStateEvent)
        {
            switch ((ApplicationStateEvent)gameEvent)
            {
                // Same shutdown as a reload request, minus the dispatch: the coaster builder is
                // left and further events are ignored.
                case ApplicationStateEvent.QuittingApp:
                    if (inCoasterBuilderMode)
                    {
                        coasterEditor.ExitCoasterBuilderMode();
                    }
                    isReloadingOrQuitting = true;
                    break;
            }
        }
        else if (gameEvent is ParkEditorEvent)
        {
            ViewManager viewManager = ViewManager.Instance;
            switch ((ParkEditorEvent)gameEvent)
            {
                // The build starts at the screen centre. Nothing at all happens at the entity cap;
                // a null payload clears the build menu flag but builds nothing.
                case ParkEditorEvent.BuildingNewParkEntity:
                    if (IsAtParkEntityLimit())
                    {
                        return;
                    }
                    inBuildMenu = false;
                    if (data == null)
                    {
                        return;
                    }
                    StartBuildParkEntity((BaseCardData)data, new Vector2(Screen.width / 2, Screen.height / 2), false);
                    break;

                // Payload must be a DragBuildingNewParkEntityCommandStruct; the entity spawns
                // under the drag's screen position and starts moving at once.
                case ParkEditorEvent.DragBuildingNewParkEntity:
                    if (IsAtParkEntityLimit())
                    {
                        return;
                    }
                    if (data == null || !(data is DragBuildingNewParkEntityCommandStruct))
                    {
                        return;
                    }
                    DragBuildingNewParkEntityCommandStruct dragPeStruct = (DragBuildingNewParkEntityCommandStruct)data;
                    Vector3 dragPos = CameraUtils.ScreenToGround(dragPeStruct.pos, 0);
                    StartBuildParkEntity(dragPeStruct.parkEntityData, dragPeStruct.pos, true);
                    break;

                // A new entity whose placing cost can't be paid is cancelled instead. Otherwise
                // ConfirmPlacement registers it in the world first; a new BYO coaster must then
                // enter the coaster builder, and if that fails it is removed and disposed and the
                // editor returns to normal without charging. Only after that is a new entity added
                // to the park and its cost charged.
                case ParkEditorEvent.ConfirmButtonPressed:
                    if (!editingExistingParkEntity && !Wallet.Instance.HasEnoughSoftCurrency(currentParkEntity.GetPlacingCost(), true))
                    {
                        HandleEvent(ParkEditorEvent.CancelButtonPressed, null);
                    }
                    else if (ConfirmPlacement())
                    {
                        if (!editingExistingParkEntity)
                        {
                            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Opening);
                            if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                            {
                                if (coasterEditor.EnterCoasterBuilderMode(true, currentParkEntity, ParkEntitiesParent, worldObject))
                                {
                                    inCoasterBuilderMode = true;
                                }
                                else
                                {
                                    // Undoes what ConfirmPlacement just did; the break skips
                                    // charging and every later confirm step.
                                    if (currentParkEntity != null)
                                    {
                                        worldObject.RemoveParkEntity(currentGridPosition, currentParkEntity.GetRotation(), currentParkEntity);
                                        currentParkEntity.CancelledEditing(worldObject);
                                        currentParkEntity.Dispose();
                                    }
                                    inConstructionMode = false;
                                    viewManager.AddView(ViewID.HORIZONTAL_CARDS_MENU_VIEW_ID, null);
                                    viewManager.AddView(ViewID.ADVANCED_UI_VIEW_ID, null);
                                    viewManager.AddView(ViewID.HEATMAPS_VIEW_ID, null);
                                    EventSystem.Dispatch(GameStateEvent.NormalGameState);
                                    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
                                    currentParkEntity = null;
                                    break;
                                }
                            }
                            ParkManager.currentPark.AddEntity(currentParkEntity, false);
                            Wallet.Instance.ConsumeSoftCurrency(currentParkEntity.GetPlacingCost());
                            MainHUDView.RefreshRedBadge();
                        }
                        // Placing or moving anything can change mechanic booth coverage, so it is
                        // marked for recomputation.
                        ParkManager.currentPark.mechanicBoothCoverageDirty = true;
                        // Ends the influence preview for this entity before the edit is finalised.
                        InfluenceSystem.Instance.StoppedEditingParkEntity(currentParkEntity);

                        inConstructionMode = false;
                        if (DecoratedBrick.CanBeAffectedByProps(currentParkEntity) || ParkEntityIdentityHelper.IsParkEntityProp(currentParkEntity))
                            AchievementManager.Instance.UpdateAverageDecorationData();
                        // Drops the lifted models back to ground height.
                        currentParkEntity.parkEntityModels.transform.DOMoveY(0, TWEEN_TIME);
                        currentParkEntity.ConfirmedEdition(worldObject);
                        // A coaster that entered the builder hands the screen to the coaster
                        // building view; everything else is reparented under the entities root and
                        // the normal HUD comes back.
                        if (inCoasterBuilderMode)
                        {
                            CoasterBuildingView.CoasterBuildingViewCommandStruct coasterBuidlingViewData = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
                            coasterBuidlingViewData.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.INITIALIZE;
                            coasterBuidlingViewData.parkEntity = currentParkEntity;
                            viewManager.AddView(ViewID.CoasterBuildingView, coasterBuidlingViewData);
                            CoasterBuildingView.UpdateViewFirstNodeSelected(CoasterSuperNode.InfluenceType.None);
                        }
                        else
                        {
                            currentParkEntity.gameObject.transform.parent = ParkEntitiesParent.transform;
                            viewManager.AddView(ViewID.HORIZONTAL_CARDS_MENU_VIEW_ID, null);
                            viewManager.AddView(ViewID.ADVANCED_UI_VIEW_ID, null);
                            viewManager.AddView(ViewID.HEATMAPS_VIEW_ID, null);
                            EventSystem.Dispatch(GameStateEvent.NormalGameState);
                            EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
                        }
                        // Only a new purchase requests a server save; a moved entity doesn't. BYO
                        // coasters travel with the event, other types send null, and utilities
                        // also mark world coverage dirty.
                        ParkChangedEventParameter parkChangedEvent = new ParkChangedEventParameter();
                        parkChangedEvent.shouldCauseServerSave = !editingExistingParkEntity;
                        parkChangedEvent.shouldSaveWorld = false;
                        if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                        {
                            parkChangedEvent.parkEntiyChanged = currentParkEntity;
                        }
                        else
                        {
                            parkChangedEvent.parkEntiyChanged = null;
                            if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.Utilities)
                            {
                                worldObject.coverageIsDirty = true;
                            }
                        }
                        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkChangedEvent);
                        // The first matching data type picks the tutorial trigger, so at most one
                        // is sent per confirm.
                        if (currentParkEntity.parkEntityData is PropData)
                        {
                            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "ClosePlacement");
                        }
                        else if (currentParkEntity.parkEntityData is InfoBoothData)
                        {
                            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "PlaceInfoBooth");
                        }
                        else if (currentParkEntity.parkEntityData is MaintenanceData)
                        {
                            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "PlaceMechaBooth");
                        }
                        else if (currentParkEntity.parkEntityData is RestoData)
                        {
                            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "PlaceResto");
                        }
                        else if (currentParkEntity.parkEntityData is BathroomData)
                        {
                            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "PlaceBathroom");
                        }
                        else if (currentParkEntity.parkEntityData is BaseCoasterData)
                        {
                            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "PlaceCoaster");
                        }
                        // Clearing the selection and edit flag here keeps the next edit from
                        // seeing this entity.
                        currentParkEntity = null;
                        editingExistingParkEntity = false;
                    }
                    break;

                // A new entity is just disposed. An existing one goes back to its pre-edit grid
                // position and rotation and is snapped there. The second influence argument tells
                // the influence system whether the entity was new.
                case ParkEditorEvent.CancelButtonPressed:
                    if (!editingExistingParkEntity)
                    {
                        if (currentParkEntity != null)
                        {
                            currentParkEntity.Dispose();
                        }
                    }
                    else
                    {
                        currentGridPosition = beforeEditGridPosition;
                        RotateBackToPreviousRotation();
                        SnapParkEntityPosition();
                        currentParkEntity.CancelledEditing(worldObject);
                    }
                    inConstructionMode = false;
                    movingParkEntity = false;
                    viewManager.AddView(ViewID.HORIZONTAL_CARDS_MENU_VIEW_ID, null);
                    viewManager.AddView(ViewID.ADVANCED_UI_VIEW_ID, null);
                    viewManager.AddView(ViewID.HEATMAPS_VIEW_ID, null);
                    EventSystem.Dispatch(GameStateEvent.NormalGameState);
                    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
                    InfluenceSystem.Instance.StoppedEditingParkEntity(currentParkEntity, !editingExistingParkEntity);
                    if (currentParkEntity != null && currentParkEntity.parkEntityData is PropData)
                    {
                        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "ClosePlacement");
                    }
                    currentParkEntity = null;
                    break;

                // Rotation needs a selected entity in construction mode; the editor view sends
                // this only while one is being edited.
                case ParkEditorEvent.RotateButtonPressed:
                    RotateCurrentParkEntity();
                    break;

                // Payload must be the ParkEntity to edit; anything else is ignored.
                case ParkEditorEvent.BeginConstructionOnParkEntity:
                    if (data is ParkEntity)
                    {
                        inBuildMenu = false;
                        currentParkEntity = (ParkEntity)data;
                        StartConstructionMode();
                    }
                    break;

                // Removes the entity by its pre-edit footprint and rotation, then refunds
                // GetRefundAmount; the balance is read before the refund so the HUD can animate
                // from the old value to the new one. A delete always requests a server save.
                case ParkEditorEvent.DeleteButtonPressed:
                    inConstructionMode = false;
                    editingExistingParkEntity = false;
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Delete);
                    InfluenceSystem.Instance.DeleteInfluentialData(currentParkEntity);
                    worldObject.RemoveParkEntity(beforeEditGridPosition, beforeEditRotation, currentParkEntity);
                    ParkManager.currentPark.RemoveEntity(currentParkEntity);
                    currentParkEntity.Dispose();
                    float oldUpdateSoftCurrency = Wallet.Instance.SoftCurrency;
                    Wallet.Instance.AddSoftCurrency(currentParkEntity.GetRefundAmount());
                    MainHUDView mainHUDView = viewManager.GetStayAliveView<MainHUDView>(ViewID.MainHUDView);
                    if (mainHUDView != null)
                    {
                        mainHUDView.StartRefreshLerpSoftCurrency(oldUpdateSoftCurrency, Wallet.Instance.SoftCurrency);
                    }
                    if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
                    {
                        EventSystem.Dispatch(ParkEditorEvent.CoasterDeleted, currentParkEntity);
                    }
                    currentParkEntity = null;
                    viewManager.AddView(ViewID.HORIZONTAL_CARDS_MENU_VIEW_ID, null);
                    viewManager.AddView(ViewID.ADVANCED_UI_VIEW_ID, null);
                    viewManager.AddView(ViewID.HEATMAPS_VIEW_ID, null);
                    EventSystem.Dispatch(GameStateEvent.NormalGameState);
                    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
                    ParkChangedEventParameter deletedParkChangedEvent = new ParkChangedEventParameter();
                    deletedParkChangedEvent.parkEntiyChanged = null;
                    deletedParkChangedEvent.shouldCauseServerSave = true;
                    deletedParkChangedEvent.shouldSaveWorld = false;
                    EventSystem.Dispatch(ParkEditorEvent.ParkChanged, deletedParkChangedEvent);
                    MainHUDView.RefreshRedBadge();
                    break;

                // A broken entity is repaired before the builder opens; inCoasterBuilderMode
                // follows whether entering succeeded.
                case ParkEditorEvent.CoasterBuilderEnter:
                    inConstructionMode = false;
                    BreakableBrick brick = currentParkEntity.construction.GetBrick<BreakableBrick>();
                    if (brick != null && brick.IsBroken)
                    {
                        brick.Repair();
                    }
                    inCoasterBuilderMode = coasterEditor.EnterCoasterBuilderMode(false, currentParkEntity, ParkEntitiesParent, worldObject);
                    break;

                // The work runs in a coroutine that waits one frame before updating.
                case ParkEditorEvent.CardUpgraded:
                    if (data is Card.CardUpgradedEventCommandStruct)
                    {
                        var upgradedData = (Card.CardUpgradedEventCommandStruct)data;
                        CoroutineRunner.RunCoroutine(OnCardUpgraded(upgradedData.cardData));
                    }
                    break;

                // Clears the previous selection's highlight and influence view before selecting
                // the new entity.
                case ParkEditorEvent.ParkEntitySelected:
                    if (data is ParkEntity)
                    {
                        UnselectCurrentParkEntity();
                        currentParkEntity = (ParkEntity)data;
                        ApplyParkEntitySelection();
                    }
                    break;

                // Payload is an object array with the old card data at index 0 and the replacement
                // at index 1.
                case ParkEditorEvent.SwapEntity:
                    if (data is object[])
                    {
                        BaseCardData oldEntity = (BaseCardData) ((object[])data)[0];
                        BaseCardData newEntity = (BaseCardData) ((object[])data)[1];
                        StartSwapEntity(oldEntity, newEntity);
                    }
                    break;
            }
        }
        else if (gameEvent is TerraformEditorEvent)
        {
            switch ((TerraformEditorEvent)gameEvent)
            {
                // Leaving terraform: painting ends, the HUD returns, and the path changes gathered
                // during the session are applied to path props, pathfinding and influences before
                // both lists are cleared for the next session.
                case TerraformEditorEvent.CancelButtonPressed:
                    inDrawPathMode = false;
                    inTerraformMode = false;
                    inDrawFenceMode = false;
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
                    EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
                    ViewManager viewManager = ViewManager.Instance;
                    viewManager.AddView(ViewID.HORIZONTAL_CARDS_MENU_VIEW_ID, null);
                    viewManager.AddView(ViewID.ADVANCED_UI_VIEW_ID, null);
                    viewManager.AddView(ViewID.HEATMAPS_VIEW_ID, null);
                    EventSystem.Dispatch(GameStateEvent.NormalGameState);
                    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
                    worldObject.PlacePathProps();
                    worldObject.UpdatePathFindingBlocks(addedPaths, removedPaths);
                    InfluenceSystem.Instance.UpdateInfluencesWithNewPathFindingBlocks(addedPaths, removedPaths);
                    addedPaths.Clear();
                    removedPaths.Clear();
                    break;

                // Locks painting so touches stop changing tiles, and ends both brushes.
                case TerraformEditorEvent.CameraToggleOn:
                    paintingLocked = true;
                    inDrawPathMode = false;
                    inDrawFenceMode = false;
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
                    break;

                // Path painting with the Path texture adds blocks to the path network.
                case TerraformEditorEvent.PaintPathToggleOn:
                    paintingLocked = false;
                    inDrawPathMode = true;
                    inDrawFenceMode = false;
                    textureToPaint = ParkConstants.TileTextureType.Path;
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathStart);
                    break;

                // Uses the same path brush as PaintPathToggleOn; only the texture differs, and
                // painting Grass takes blocks out of the path network.
                case TerraformEditorEvent.PaintGrassToggleOn:
                    paintingLocked = false;
                    inDrawPathMode = true;
                    inDrawFenceMode = false;
                    textureToPaint = ParkConstants.TileTextureType.Grass;
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathStart);
                    break;

                // A null payload selects Fence.NO_FENCE and an int payload selects that fence ID;
                // any other payload keeps the previous fence.
                case TerraformEditorEvent.FenceToggleOn:
                    paintingLocked = false;
                    inDrawFenceMode = true;
                    inDrawPathMode = false;
                    if (data == null)
                    {
                        fenceIDToPaint = Fence.NO_FENCE;
                    }
                    else if (data is int)
                    {
                        fenceIDToPaint = (int)data;
                    }
                    EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
                    EventSystem.Dispatch(ParkEditorEvent.PaintingFenceStarted);
                    break;
            }
        }
        else if (gameEvent is CoasterBuildingEvent)
        {
            switch ((CoasterBuildingEvent)gameEvent)
            {
                // Both exits clear the builder flag and let CoasterEditor tear the builder down,
                // the second from its run-test mode back to the main HUD.
                case CoasterBuildingEvent.ExitCoasterBuilder:
                    inCoasterBuilderMode = false;
                    coasterEditor.ExitCoasterBuilderMode();
                    break;

                case CoasterBuildingEvent.ExitCoasterBuilderFromRunTestMode:
                    inCoasterBuilderMode = false;
                    coasterEditor.ExitRunTestModeToMainHUD();
                    break;
            }
        }
        else if (gameEvent is UIEvent)
        {
            UIEvent uiEvent = (UIEvent)gameEvent;
            switch (uiEvent)
            {
                // Marks the build menu open so taps are ignored until a build starts or the flags
                // reset.
                case UIEvent.BuildButtonPressed:
                    inBuildMenu = true;
                    break;

                // Switches the main HUD to its info-only layout with the entrance info panel and
                // cards menu, dropping the heatmaps view, and reports the player's level to
                // analytics.
                case UIEvent.FinanceButtonPressed:
                    AnalyticsWrapper.SendEvent(AnalyticsConstants.CheckHeatmapsEventName, new Dictionary<string, object> { { "checkHeatMapPlayerLevel", Account.Instance.PlayerLevel } });
                    MainHUDView.ClearScreen();
                    ViewManager viewManager = ViewManager.Instance;
                    viewManager.RemoveView(ViewID.HEATMAPS_VIEW_ID);
                    viewManager.AddView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
                    viewManager.AddView(ViewID.HORIZONTAL_CARDS_MENU_VIEW_ID, null);
                    viewManager.AddView(ViewID.PARK_ENTRANCE_INFO_VIEW_ID, null);
                    break;

                case UIEvent.MainHUDUIButtonPressed:
                    UnselectCurrentParkEntity();
                    break;
            }
        }
    }

    /// <summary>
    /// Waits one frame, refreshes influences and an open info panel, then for cards whose entity
    /// isn't a coaster waits 3 seconds and plays the upgrade effect on each entity whose basic
    /// brick matches the card's identification name, yielding a frame after every tenth entity (i =
    /// 10, 20, ...) to spread the cost.
    /// </summary>
    private IEnumerator OnCardUpgraded(Card cardData)
    {
        yield return null;
        InfluenceSystem.Instance.UpdateWithUpgradedCard(cardData);
        if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
        {
            InfoPanelView.InfoPanelViewCommandStruct infoPanelRefreshCommand = new InfoPanelView.InfoPanelViewCommandStruct();
            infoPanelRefreshCommand.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.REFRESH_VIEW;
            ViewManager.Instance.UpdateView(ViewID.InfoPanelView, infoPanelRefreshCommand);
        }
        InfluenceSystem.Instance.UpdateInfluenceableParkEntityVisualsOnCardUpgraded(currentParkEntity);
        if (cardData.entityData.GetCoasterType() == CoasterType.NONE)
        {
            yield return new WaitForSeconds(3F);
            List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
            int parkEntitiesCount = parkEntities.Count;
            for (int i = 0; i < parkEntitiesCount; i++)
            {
                ParkEntity parkEntity = parkEntities[i];
                if (parkEntity != null && parkEntity.construction != null)
                {
                    BasicBrick basicBrick = parkEntity.construction.GetBrick<BasicBrick>();
                    if (basicBrick != null && basicBrick.data != null && basicBrick.data.identificationName == cardData.entityData.identificationName)
                    {
                        parkEntity.PlayUpgradeVFX();
                    }
                }
                if (i > 0 && i % 10 == 0)
                {
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Callback for an asynchronous build. A null entity is handled as a cancel. Otherwise the
    /// entity is put on the grid under the stored screen position and checked for occupancy and,
    /// for BYO coasters, safe tiles before the editor HUD opens.
    /// </summary>
    private void OnCreateParkEntityDone(ParkEntity createdParkEntity)
    {
        if (createdParkEntity == null)
        {
            EventSystem.Dispatch(ParkEditorEvent.CancelButtonPressed);
            return;
        }
        currentParkEntity = createdParkEntity;
        inConstructionMode = true;

        Vector3 worldSpacePosition = CameraUtils.ScreenToGround(buildParkEntityPosition, 0f);

        Point currentSizing = createdParkEntity.GetCurrentSizing();
        Point gridPosition = CalculateGridPoint(worldSpacePosition);
        // A button build spawns at the screen centre, which can fall outside the grid, so it is
        // clamped to keep the whole footprint inside; with worldSize 64 and a 3 by 3 entity, x and
        // y end up between 0 and 61.
        if (buildParkEntityType == ParkEntityBuildType.FromButton)
        {
            gridPosition = ClampGridPoint(gridPosition, currentSizing);
        }

        Vector3 placementPosition = CalculatePlacementPosition(gridPosition, currentSizing);
        createdParkEntity.gameObject.transform.position = placementPosition;
        currentGridPosition = gridPosition;
        currentParkEntity.PositionInGrid = currentGridPosition;
        currentParkEntity.StartedEditing();

        bool[][] areTilesOccupied;
        isValidPlacement = worldObject.AreTilesAvailable(currentParkEntity, currentGridPosition, out areTilesOccupied);
        // Entities that aren't BYO coasters pass an empty safe-tile array and count as safe.
        bool[][] areSafeTilesOccupied = new bool[0][];
        if (currentParkEntity.parkEntityData is BYOCoasterData)
        {
            isSafePlacement = worldObject.AreSafeTilesAvailable(currentParkEntity, currentGridPosition, out areSafeTilesOccupied);
        }
        else
        {
            isSafePlacement = true;
        }
        currentParkEntity.ParkEntityMoved(areTilesOccupied, areSafeTilesOccupied);
        if (currentParkEntity.parkEntityData is PropData)
        {
            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "PropPlacing");
        }

        // During these drag tutorial steps, finishing the step takes the place of opening the
        // editor HUD.
        if (TutorialManager.Instance.IsInStep && (TutorialManager.Instance.currentTuto.triggerId == "DragMerryGoRound" || TutorialManager.Instance.currentTuto.triggerId == "DragCoaster" ||
        TutorialManager.Instance.currentTuto.triggerId == "DragBurger" || TutorialManager.Instance.currentTuto.triggerId == "DragToilet"))
        {
            TutorialManager.Instance.FinishStep();
        }
        else
        {
            OpenParkEditorHUDView();
        }

        // A drag build starts moving at once, as if the touch had grabbed it, with the grab offset
        // measured from the spawn point.
        if (buildParkEntityType == ParkEntityBuildType.Dragging)
        {
            movingParkEntity = true;
            peMoveInputStartPosition = worldSpacePosition;
            startingPEGridPosition = currentGridPosition;
            currentGridDist = new Point(0, 0);
            currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
            currentParkEntity.parkEntityModels.transform.DOMoveY(DIST_OFF_GROUND_MOVING, TWEEN_TIME);
            EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityStart);
            InputSystem.ForceInputStartedOnUI(false, buildParkEntityPosition);
        }
        // Reset so a later callback can't reuse this build's type.
        buildParkEntityType = ParkEntityBuildType.None;
    }

    /// <summary>
    /// Stores how and where the build started, then creates the entity asynchronously;
    /// OnCreateParkEntityDone reads those stored values.
    /// </summary>
    private void StartBuildParkEntity(BaseCardData peData, Vector2 startPosition, bool fromDraggingInput)
    {
        if (fromDraggingInput)
        {
            buildParkEntityType = ParkEntityBuildType.Dragging;
        }
        else
        {
            buildParkEntityType = ParkEntityBuildType.FromButton;
        }
        buildParkEntityPosition = startPosition;
        ParkEntity.CreateParkEntity(peData, OnCreateParkEntityDone);
    }

    /// <summary>
    /// Replaces the old entity in place with the same world position, grid position and rotation,
    /// then refreshes influence and decoration data. If either entity is missing the swap is
    /// dropped.
    /// </summary>
    private void OnCreateSwappedEntityDone(ParkEntity newParkEntity)
    {
        if (parkEntityToSwap == null || newParkEntity == null)
        {
            parkEntityToSwap = null;
            return;
        }

        Vector3 oldPosition = parkEntityToSwap.gameObject.transform.position;
        Point oldGridPosition = parkEntityToSwap.PositionInGrid;
        ParkConstants.RotationAngleMultiplier oldRotation = parkEntityToSwap.GetRotation();
        // Influence data, world tiles and park registration of the old entity are all cleared
        // before it is disposed, so the new one can take the same tiles.
        InfluenceSystem.Instance.DeleteInfluentialData(parkEntityToSwap);
        worldObject.RemoveParkEntity(oldGridPosition, oldRotation, parkEntityToSwap);
        ParkManager.currentPark.RemoveEntity(parkEntityToSwap, true);
        parkEntityToSwap.Dispose();

        newParkEntity.gameObject.transform.position = oldPosition;
        newParkEntity.PositionInGrid = oldGridPosition;
        worldObject.AddParkEntity(oldGridPosition, newParkEntity);
        ParkManager.currentPark.AddEntity(newParkEntity, true);
        newParkEntity.ConfirmedEdition(worldObject);
        newParkEntity.gameObject.transform.parent = ParkEntitiesParent.transform;

        // Rotation multiplier times 90 gives degrees, e.g. a multiplier of 2 is 180 degrees; the
        // visuals are rotated by that amount with no tween.
        int newRotationDegrees = (int)oldRotation * 90;
        newParkEntity.SetRotation(oldRotation);
        Vector3 newRot = Quaternion.Euler(0f, newRotationDegrees, 0f).eulerAngles;
        newParkEntity.visualComponentsParent.transform.Rotate(newRot);

        InfluenceSystem.Instance.UpdateInfluenceData(newParkEntity);
        AchievementManager.Instance.UpdateAverageDecorationData();
        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);

        parkEntityToSwap = null;
    }

    /// <summary>
    /// Only the first decoration whose identification name matches oldEntity is swapped; if none
    /// matches, nothing is created.
    /// </summary>
    private void StartSwapEntity(BaseCardData oldEntity, BaseCardData newEntity)
    {
        List<ParkEntity> allDecorations = ParkManager.currentPark.GetAllDecorations();
        int decorationsCount = allDecorations.Count;
        for (int i = 0; i < decorationsCount; i++)
        {
            ParkEntity parkEntity = allDecorations[i];
            if (parkEntity.parkEntityData.identificationName == oldEntity.identificationName)
            {
                parkEntityToSwap = parkEntity;
                ParkEntity.CreateParkEntity(newEntity, OnCreateSwappedEntityDone);
                break;
            }
        }
    }

    /// <summary>
    /// Opens the view in CreatingNewParkEntity mode with the current validity, safety and selected
    /// entity.
    /// </summary>
    public void OpenParkEditorHUDView()
    {
        ParkEditorView.ParkEditorViewCommandObject viewCommand;
        viewCommand = new ParkEditorView.ParkEditorViewCommandObject()
        {
            type = ParkEditorView.ParkEditorViewCommand.CreatingNewParkEntity,
            placementValidity = isValidPlacement,
            placementSafety = isSafePlacement,
            parkEntity = currentParkEntity
        };
        ViewManager.Instance.AddView(ViewID.ParkEditorView, viewCommand);
    }

    /// <summary>
    /// Starts editing an entity that already stands in the park. The connection check stops first
    /// so it doesn't run on an entity being moved. The current position and rotation are saved for
    /// cancel and delete, and placement starts as valid and safe because the entity is still where
    /// it stood.
    /// </summary>
    private void StartConstructionMode()
    {
        StopCheckParkEntitiesConnections();
        inConstructionMode = true;
        editingExistingParkEntity = true;
        currentGridPosition = CalculatePEGridPosition(currentParkEntity);
        beforeEditGridPosition = currentGridPosition;
        beforeEditRotation = currentParkEntity.GetRotation();
        isValidPlacement = true;
        isSafePlacement = true;
        InfluenceSystem.Instance.StartedEditingParkEntity(currentParkEntity);
        ParkEditorView.ParkEditorViewCommand vCommand;
        if (currentParkEntity.parkEntityData.cardType == CardTypeEnum.BYO)
        {
            vCommand = ParkEditorView.ParkEditorViewCommand.EditingExistingCoaster;
        }
        else
        {
            vCommand = ParkEditorView.ParkEditorViewCommand.EditingExistingParkEntity;
        }
        ParkEditorView.ParkEditorViewCommandObject viewCommand = new ParkEditorView.ParkEditorViewCommandObject()
        {
            type = vCommand,
            placementValidity = isValidPlacement,
            placementSafety = isSafePlacement,
            parkEntity = currentParkEntity
        };
        ViewManager.Instance.AddView(ViewID.ParkEditorView, viewCommand);
        // Any exception from stopping the highlight or starting editing is discarded, so
        // ParkEditorState is still dispatched.
        try {
            currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
            currentParkEntity.StartedEditing();
        } catch(System.Exception) {}

        EventSystem.Dispatch(GameStateEvent.ParkEditorState);
    }

    /// <summary>
    /// An existing entity's old footprint is taken out of the world before its new one goes in; the
    /// method returns true on every path.
    /// </summary>
    private bool ConfirmPlacement()
    {
        if (editingExistingParkEntity)
        {
            worldObject.RemoveParkEntity(beforeEditGridPosition, beforeEditRotation, currentParkEntity);
        }
        worldObject.AddParkEntity(currentGridPosition, currentParkEntity);
        SnapParkEntityVisual();
        EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityEnded);
        if (!editingExistingParkEntity)
        {
            currentParkEntity.parkEntityData.DispatchMissionEvent(MissionActionEnum.Place, 1);
        }
        return true;
    }

    /// <summary>
    /// Creates each saved entity asynchronously, skipping saves whose card isn't in the database,
    /// and yields a frame after every third one (i = 3, 6, 9, ...). It then waits until the load
    /// callback has fired for every load it started, e.g. 20 saves with 2 unknown cards wait for 18
    /// callbacks.
    /// </summary>
    public IEnumerator LoadParkEntities(ParkEntitySaveData[] parkEntitySaveDatas)
    {
        isLoadingParkEntities = true;

        coastersToLoad = new List<ParkEntity>();
        loadedParkEntitiesCount = 0;
        if (parkEntitySaveDatas != null)
        {
            DefaultPriceResetData priceResetData = GameDataManager.GetInstanceFromDatabase<DefaultPriceResetData>("EntityDefaultPriceReset");
            shouldResetDefaultPrice = priceResetData.resetDefaultPrice;
            if (shouldResetDefaultPrice)
            {
                shouldResetDefaultPrice = GameVersionUtils.IsSavedGameFromOlderVersion();
            }
            int parkEntityCount = parkEntitySaveDatas.Length;
            int errorCount = 0;
            for (int i = 0; i < parkEntityCount; i++)
            {
                ParkEntitySaveData peSaveData = parkEntitySaveDatas[i];
                BaseCardData parkEntityData = CardDatabase.GetCardByIdentificationName(peSaveData.identificationName);
                if (parkEntityData == null)
                {
                    errorCount++;
                    continue;
                }

                ParkEntity.LoadDatafromSaveData(peSaveData, parkEntityData, worldObject, ParkEntitiesParent, OnLoadedParkEntityDone);
                if (i > 0 && i % 3 == 0)
                {
                    yield return null;
                }
            }

            int totalParkEntitiesToLoad = parkEntityCount - errorCount;
            while (loadedParkEntitiesCount < totalParkEntitiesToLoad)
            {
                yield return null;
            }

            // Influence data is built only once every entity exists; it yields at i = 0, 5, 10,
            // ..., so a frame passes after the first entity and then after every fifth.
            List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
            for (int i = 0; i < allParkEntities.Count; i++)
            {
                InfluenceSystem.Instance.UpdateInfluenceData(allParkEntities[i]);
                if (i % 5 == 0)
                {
                    yield return null;
                }
            }

            // Subsystems start only after every entity's influence data is in place.
            InfluenceSystem.Instance.InitializeInfluenceSubsystems();
        }

        // Path props are placed even when there was no save data.
        worldObject.PlacePathProps();
        isLoadingParkEntities = false;
        // Track loading waits in a separate coroutine for shouldLoadCoasterTracks; with no
        // coasters the loaded flag is set at once.
        if (coastersToLoad.Count > 0)
        {
            CoroutineRunner.RunCoroutine(LoadCoasterTracks());
        }
        else
        {
            CoasterEditor.areCoastersLoaded = true;
        }
    }

    private IEnumerator LoadCoasterTracks()
    {
        while (!shouldLoadCoasterTracks)
        {
            yield return null;
        }
        CoroutineRunner.RunCoroutine(coasterEditor.LoadCoasterTracks(coastersToLoad));
    }

    /// <summary>
    /// Counts every callback before the null check, because LoadParkEntities waits on a count that
    /// includes failed loads.
    /// </summary>
    private void OnLoadedParkEntityDone(ParkEntity loadedParkEntity)
    {
        loadedParkEntitiesCount++;
        if(loadedParkEntity == null)
        {
            return;
        }
        ParkManager.currentPark.AddEntityFromSavedData(loadedParkEntity);
        if(shouldResetDefaultPrice)
        {
            CollectableBrick collectableBrick = loadedParkEntity.construction.GetBrick<CollectableBrick>();
            if (collectableBrick != null)
            {
                collectableBrick.ResetPriceToDefault();
            }
        }
        if(ParkEntityIdentityHelper.IsParkEntityCoaster(loadedParkEntity.parkEntityData))
        {
            coastersToLoad.Add(loadedParkEntity);
        }
    }

    /// <summary>
    /// Hands the park's current entity list to the expansion manager to check expansion ownership.
    /// </summary>
    public void SynchWithParkExpansionManager()
    {
        parkExpansionManager.CheckParkExpansionsOwnership(ParkManager.currentPark.GetParkEntitiesAsList());
    }

    /// <summary>
    /// Tiles are 10 units wide and the grid's middle index sits at world 0. With worldSize 64, x =
    /// 5 gives (5 - 5) / 10 + 32 = 32 and x = -15 gives -2 + 32 = 30. Results outside 0 to
    /// worldSize - 1 come back unclamped.
    /// </summary>
    private Point CalculateGridPoint(Vector3 worldSpacePosition)
    {
        int worldSize = worldObject.WorldSize;
        return new Point(
            (int)Mathf.Round((worldSpacePosition.x - 5f) / 10f + worldSize / 2),
            (int)Mathf.Round((worldSpacePosition.z - 5f) / 10f) + worldSize / 2);
    }

    /// <summary>
    /// Inverse of CalculatePlacementPosition: moves from the footprint centre back to its first
    /// tile's centre, then grids it. With worldSize 64 and a 3-wide entity at x = -205: -205 - (1.5
    /// - 0.5) * 10 = -215, and (-215 - 5) / 10 + 32 = 10.
    /// </summary>
    private Point CalculatePEGridPosition(ParkEntity parkEntity)
    {
        Point sizing = parkEntity.GetCurrentSizing();
        float x, y;
        x = parkEntity.gameObject.transform.position.x - (sizing.x / 2.0f - 0.5f) * 10f;
        y = parkEntity.gameObject.transform.position.z - (sizing.y / 2.0f - 0.5f) * 10f;
        return CalculateGridPoint(new Vector3(x, 0, y));
    }

    /// <summary>
    /// Returns the footprint's centre on the ground: grid x 10, size 3 and worldSize 64 give (10 -
    /// 32 + 1.5) * 10 = -205.
    /// </summary>
    public Vector3 CalculatePlacementPosition(Point gridPosition, Point peSize)
    {
        int worldSize = worldObject.WorldSize;
        float x = (gridPosition.x - worldSize / 2.0f + peSize.x / 2.0f) * 10f;
        float y = (gridPosition.y - worldSize / 2.0f + peSize.y / 2.0f) * 10f;
        return new Vector3(x, 0, y);
    }

    private void UpdateParkEntityPosition(Vector2 prevInputPos, Vector2 currentInputPos)
    {
        Vector3 distToMove = CameraUtils.ScreenToGround(currentInputPos, 0f) - CameraUtils.ScreenToGround(prevInputPos, 0f);
        currentParkEntity.gameObject.transform.position += distToMove;
    }

    private void UpdateParkEntityPosition(Vector3 position)
    {
        currentParkEntity.gameObject.transform.position = position;
    }

    /// <summary>
    /// A touch inside the selected entity's footprint grabs it in construction mode; in unlocked
    /// path or fence mode the touch paints the tile under it; otherwise, outside the coaster
    /// builder, open icon marker bubbles close.
    /// </summary>
    private void OnScreenInputHandler(Vector2 inputPosition)
    {
        if (inConstructionMode)
        {
            Vector3 worldSpacePosition = CameraUtils.ScreenToGround(inputPosition, 0f);
            Point gridPosition = CalculateGridPoint(worldSpacePosition);
            Point peSizing = currentParkEntity.GetCurrentSizing();
            // Footprint test: an entity at (10, 10) with sizing (2, 3) is grabbed by touches on x
            // 10 to 11 and y 10 to 12.
            if (gridPosition.x >= currentGridPosition.x && gridPosition.x < currentGridPosition.x + peSizing.x
                && gridPosition.y >= currentGridPosition.y && gridPosition.y < currentGridPosition.y + peSizing.y)
            {
                movingParkEntity = true;
                peMoveInputStartPosition = worldSpacePosition;
                startingPEGridPosition = currentGridPosition;
                currentGridDist = new Point(0, 0);
                currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
                currentParkEntity.parkEntityModels.transform.DOMoveY(DIST_OFF_GROUND_MOVING, TWEEN_TIME);
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Lift);
                EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityStart);
            }
        }
        else if (inDrawPathMode && !paintingLocked)
        {
            currentlyPaintingPath = true;
            Vector3 worldSpacePosition = CameraUtils.ScreenToGround(inputPosition, 0f);
            WorldBlock block = worldObject.GetBlockAtPosition(worldSpacePosition);
            // A block is recorded only when it can take a path, actually changes texture and has
            // no fence; the texture is set afterwards either way.
            if (block != null && block.CanPlacePathOn() && block.GetTileTextureType() != textureToPaint && !block.HasFence())
            {
                if (textureToPaint == ParkConstants.TileTextureType.Path)
                {
                    addedPaths.Add(block);
                }
                else
                {
                    removedPaths.Add(block);
                }
            }
            worldObject.SetBlockTileType(worldSpacePosition, textureToPaint);
        }
        else if (inDrawFenceMode && !paintingLocked)
        {
            currentlyPaintingFence = true;
            Vector3 worldSpacePosition = CameraUtils.ScreenToGround(inputPosition, 0f);
            WorldBlock block = worldObject.GetBlockAtPosition(worldSpacePosition);
            // A path tile the fence brush lands on is recorded as a removed path for the
            // pathfinding update.
            if (block != null && block.GetTileTextureType() == ParkConstants.TileTextureType.Path)
            {
                removedPaths.Add(block);
            }
            worldObject.SetFenceType(worldSpacePosition, fenceIDToPaint);
        }
        else if (!inCoasterBuilderMode)
        {
            //Close open icon marker bubbles
            ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();
            TrainStationIconMarkerManager.Instance.CloseIconMarkerBubbles();
        }
    }

    /// <summary>
    /// Ignored in every editing mode. Otherwise clears the selection, opens an expansion's bubbles
    /// if its collider was hit, handles taps on the entrance area, and on an entity prefers
    /// collecting cash, then repairing, and selects it only when neither applies.
    /// </summary>
    private void OnTapHandler(Vector2 tapPosition)
    {
        if (inConstructionMode || inTerraformMode || inBuildMenu || inCoasterBuilderMode || inColorVariationMode)
        {
            return;
        }
        UnselectCurrentParkEntity();
        Collider collider = CameraUtils.RaycastFromInput(tapPosition);
        if (collider != null && collider.gameObject.GetComponent<ParkExpansion>() != null)
        {
            ParkExpansionIconMarkerManager.Instance.OpenIconMarkerBubbles(collider.gameObject.GetComponent<ParkExpansion>().ParkExpansionID);
        }
        Vector3 worldSpacePosition = CameraUtils.ScreenToGround(tapPosition, 0f);
        Point gridPosition = CalculateGridPoint(worldSpacePosition);
        // Entrance area, outside tutorial sequences: grid y from -5 to -1, just below the grid,
        // and x within 4 of the middle; with worldSize 64 that is x 28 to 36. A full entrance is
        // collected, otherwise its info panel opens.
        if (!TutorialManager.Instance.IsInSequence && gridPosition.y < 0 && gridPosition.y > -6 &&
            gridPosition.x >= worldObject.WorldSize / 2 - 4 && gridPosition.x <= worldObject.WorldSize / 2 + 4)
        {
            ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
            if (parkEntrance.IsFilledToCollect())
            {
                parkEntrance.CollectCash();
                CloseInfoPanelView();
            }
            else
            {
                OpenParkEntranceInfoPanel();
            }
            return;
        }
        // The tapped tile's entity becomes the selection; an empty tile closes an open info panel
        // and leaves nothing selected.
        currentParkEntity = worldObject.CheckTile(gridPosition);
        if (currentParkEntity == null)
        {
            if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
            {
                InfoPanelView.InfoPanelViewCommandStruct infoPanelCloseCommand = new InfoPanelView.InfoPanelViewCommandStruct();
                infoPanelCloseCommand.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
                ViewManager.Instance.UpdateView(ViewID.InfoPanelView, infoPanelCloseCommand);
            }
            return;
        }

        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, new object[]{"LastTapEntity", currentParkEntity});

        CollectableBrick collectableBrick = currentParkEntity.construction.GetBrick<CollectableBrick>();
        if (collectableBrick != null)
        {
            // Any non-zero result means there is cash to collect, which takes priority over
            // repairing and selecting.
            if (collectableBrick.IsFilledToCollect() != 0)
            {
                collectableBrick.CollectCash();
                CloseInfoPanelView();
                return;
            }
            else
            {
                BreakableBrick breakableBrick = currentParkEntity.construction.GetBrick<BreakableBrick>();
                if (breakableBrick != null && breakableBrick.IsBroken)
                {
                    breakableBrick.Repair();
                    CloseInfoPanelView();
                    return;
                }
            }
        }
        ApplyParkEntitySelection();
    }

    /// <summary>
    /// Shows the entrance in the info panel, updating it when it is already open and adding it
    /// otherwise.
    /// </summary>
    public static void OpenParkEntranceInfoPanel()
    {
        InfoPanelView.InfoPanelViewCommandStruct openInfoPanelCommand = new InfoPanelView.InfoPanelViewCommandStruct();
        openInfoPanelCommand.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.SHOW_PARK_ENTRANCE;
        if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
        {
            ViewManager.Instance.UpdateView(ViewID.InfoPanelView, openInfoPanelCommand);
        }
        else
        {
            ViewManager.Instance.AddView(ViewID.InfoPanelView, openInfoPanelCommand);
        }
    }

    /// <summary>
    /// Stops the highlight and influence view of the selected entity before dropping the reference;
    /// safe to call with nothing selected.
    /// </summary>
    private void UnselectCurrentParkEntity()
    {
        if (currentParkEntity != null)
        {
            currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
            InfluenceSystem.Instance.StoppedVisualizingParkEntity(currentParkEntity);
            currentParkEntity = null;
        }
    }

    /// <summary>
    /// Highlights the selection, shows its influence area and highlighted rides only when it has an
    /// InfluenceBrick, and opens or refreshes the info panel with it.
    /// </summary>
    private void ApplyParkEntitySelection()
    {
        if (currentParkEntity == null)
        {
            return;
        }
        currentParkEntity.construction.GetBrick<BasicBrick>().StartHighlightAnimation();
        if (currentParkEntity.construction.GetBrick<InfluenceBrick>() != null)
        {
            currentParkEntity.gameObject.GetComponent<ParkEntityComponent>().ShowAreaOfInfluenceTiles();
            InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentParkEntity.PositionInGrid);
        }
        InfoPanelView.InfoPanelViewCommandStruct panelViewCommand = new InfoPanelView.InfoPanelViewCommandStruct();
        panelViewCommand.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.INITIALIZE;
        panelViewCommand.parkEntity = currentParkEntity;
        if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
        {
            ViewManager.Instance.UpdateView(ViewID.InfoPanelView, panelViewCommand);
        }
        else
        {
            ViewManager.Instance.AddView(ViewID.InfoPanelView, panelViewCommand);
        }
    }

    /// <summary>
    /// A hold on an entity collects its cash and repairs it if needed, closes the info panel and
    /// any influence area of the old selection, then lifts the entity and enters construction mode
    /// on it so the same touch can drag it.
    /// </summary>
    private void OnHoldHandler(Vector2 tapPosition)
    {
        if (inConstructionMode || inCoasterBuilderMode)
        {
            return;
        }

        Vector3 worldSpacePosition = CameraUtils.ScreenToGround(tapPosition, 0f);
        Point gridPosition = CalculateGridPoint(worldSpacePosition);

        ParkEntity newParkEntity = worldObject.CheckTile(gridPosition);
        if(newParkEntity == null)
        {
            return;
        }

        CollectableBrick collectableBrick = newParkEntity.construction.GetBrick<CollectableBrick>();
        if (collectableBrick != null && collectableBrick.IsFilledToCollect() != 0)
        {
            collectableBrick.CollectCash();
        }

        BreakableBrick breakableBrick = newParkEntity.construction.GetBrick<BreakableBrick>();
        if (breakableBrick != null && breakableBrick.IsBroken)
        {
            breakableBrick.Repair();
        }

        ViewManager.Instance.RemoveView(ViewID.InfoPanelView);
        if (currentParkEntity != null)
        {
            InfluenceBrick currentInfluenceBrick = currentParkEntity.construction.GetBrick<InfluenceBrick>();
            if (currentInfluenceBrick != null)
            {
                currentInfluenceBrick.HideAreaOfInfluence();
            }
        }
        currentParkEntity = newParkEntity;
        movingParkEntity = true;
        peMoveInputStartPosition = worldSpacePosition;
        // currentGridPosition isn't set yet here, so the start position comes from the transform;
        // StartConstructionMode sets currentGridPosition with the same formula.
        startingPEGridPosition = CalculatePEGridPosition(currentParkEntity);
        currentGridDist = new Point(0, 0);
        currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
        currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
        currentParkEntity.parkEntityModels.transform.DOMoveY(DIST_OFF_GROUND_MOVING, TWEEN_TIME);
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Lift);

        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, new object[]{"LastHoldEntity", currentParkEntity});

        EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityStart);
        StartConstructionMode();
    }

    /// <summary>
    /// While an entity is held, it follows the finger and its grid spot, occupancy and highlighted
    /// rides update each time the drag crosses a tile; otherwise an active, unlocked brush paints
    /// the tile under the finger.
    /// </summary>
    private void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (movingParkEntity)
        {
            currentParkEntity.RemoveUnderbuildingWorldBlocks(worldObject);
            // The entity follows the finger smoothly; only the grid position is quantised.
            UpdateParkEntityPosition(currentDistanceBetweenPEAndInput + CameraUtils.ScreenToGround(curDragPos, 0f));
            Vector3 currInputWorldSpacePos = CameraUtils.ScreenToGround(curDragPos, 0f);
            Vector3 inputGridDist = currInputWorldSpacePos - peMoveInputStartPosition;
            // Drag distance rounds to whole tiles: 14 units is 1 tile and 16 units is 2.
            Point newGridDist = new Point(Mathf.RoundToInt(inputGridDist.x / 10f), Mathf.RoundToInt(inputGridDist.z / 10f));
            if (newGridDist == currentGridDist)
            {
                return;
            }
            currentGridDist = newGridDist;
            Point peSize = currentParkEntity.GetCurrentSizing();
            Point desiredGridPosition = startingPEGridPosition + currentGridDist;
            // currentGridPosition is clamped so the footprint stays inside the world even when the
            // finger goes past its edge.
            currentGridPosition = ClampGridPoint(desiredGridPosition, peSize);

            bool[][] areTilesOccupied;
            bool newPositionIsValid = worldObject.AreTilesAvailable(currentParkEntity, desiredGridPosition, out areTilesOccupied);
            bool[][] areSafeTilesOccupied = new bool[0][];
            bool newpositionIsSafe = true;
            if (currentParkEntity.parkEntityData is BYOCoasterData)
            {
                newpositionIsSafe = worldObject.AreSafeTilesAvailable(currentParkEntity, currentGridPosition, out areSafeTilesOccupied);
            }
            currentParkEntity.ParkEntityMoved(areTilesOccupied, areSafeTilesOccupied);
            CheckForValidityChange(newPositionIsValid, newpositionIsSafe);
            InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
        }
        else if (currentlyPaintingPath && !paintingLocked)
        {
            Vector3 worldSpacePosition = CameraUtils.ScreenToGround(curDragPos, 0f);
            WorldBlock block = worldObject.GetBlockAtPosition(worldSpacePosition);
            if (block != null && block.CanPlacePathOn() && block.GetTileTextureType() != textureToPaint)
            {
                if (textureToPaint == ParkConstants.TileTextureType.Path)
                {
                    addedPaths.Add(block);
                }
                else
                {
                    removedPaths.Add(block);
                }
            }
            worldObject.SetBlockTileType(worldSpacePosition, textureToPaint);
        }
        else if (currentlyPaintingFence && !paintingLocked)
        {
            Vector3 worldSpacePosition = CameraUtils.ScreenToGround(curDragPos, 0f);
            WorldBlock block = worldObject.GetBlockAtPosition(worldSpacePosition);
            if (block != null && block.GetTileTextureType() == ParkConstants.TileTextureType.Path)
            {
                removedPaths.Add(block);
            }
            worldObject.SetFenceType(worldSpacePosition, fenceIDToPaint);
        }
    }

    /// <summary>
    /// On release a held entity snaps to its grid spot, is re-validated and drops to the ground;
    /// for a brush, the touch just stops painting.
    /// </summary>
    private void OnSingleTouchEndedHandler()
    {
        if (movingParkEntity)
        {
            movingParkEntity = false;
            SnapParkEntityPosition();
            EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityEnded);
            currentParkEntity.parkEntityModels.transform.DOMoveY(0, TWEEN_TIME);
            currentParkEntity.PlayPlacedVFX();
        }
        else if (currentlyPaintingPath && !paintingLocked)
        {
            currentlyPaintingPath = false;
        }
        else if (currentlyPaintingFence && !paintingLocked)
        {
            currentlyPaintingFence = false;
        }
    }

    /// <summary>
    /// Tweens the entity onto its grid spot, re-runs the occupancy and, for BYO coasters, safe-tile
    /// checks, and pushes any validity change to the editor view.
    /// </summary>
    private void SnapParkEntityPosition(bool fromRotation = false)
    {
        SnapParkEntityVisual(fromRotation);
        bool[][] areTilesOccupied;
        bool newPositionIsValid = worldObject.AreTilesAvailable(currentParkEntity, currentGridPosition, out areTilesOccupied);
        bool[][] areSafeTilesOccupied = new bool[0][];
        bool newpositionIsSafe = true;
        if (currentParkEntity.parkEntityData is BYOCoasterData)
        {
            newpositionIsSafe = worldObject.AreSafeTilesAvailable(currentParkEntity, currentGridPosition, out areSafeTilesOccupied);
        }
        currentParkEntity.ParkEntityMoved(areTilesOccupied, areSafeTilesOccupied);
        CheckForValidityChange(newPositionIsValid, newpositionIsSafe);
        if (newPositionIsValid)
        {
            EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, new object[]{"IsPlacementValid", InfluenceSystem.Instance.IsInfluencer});
        }
    }

    /// <summary>
    /// Tweens the entity to the centre of its footprint, clamped by the world bounds. After a
    /// rotation a non-square footprint can be pushed back by that clamp; then currentGridPosition
    /// is recomputed from the clamped spot with the same inverse as CalculatePEGridPosition so grid
    /// and visual agree.
    /// </summary>
    private void SnapParkEntityVisual(bool fromRotation = false)
    {
        Point sizing = currentParkEntity.GetCurrentSizing();
        Vector3 destination = CalculatePlacementPosition(currentGridPosition, sizing);
        Vector3 moveTo = worldObject.GetWorldBounds().ClampParkEntity(destination, currentParkEntity);
        peTween = currentParkEntity.gameObject.transform.DOMove(moveTo, TWEEN_TIME).SetEase(TWEEN_TYPE);
        if (fromRotation && sizing.x != sizing.y && destination != moveTo)
        {
            float x, y;
            x = moveTo.x - (sizing.x / 2.0f - 0.5f) * 10f;
            y = moveTo.z - (sizing.y / 2.0f - 0.5f) * 10f;
            currentGridPosition = CalculateGridPoint(new Vector3(x, 0, y));
        }

        EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, new object[]{"LastDestinationPosition", destination});
    }

    /// <summary>
    /// Turns the entity one step, tweens its visuals to multiplier times 90 degrees, then snaps so
    /// the turned footprint is re-clamped and re-validated.
    /// </summary>
    private void RotateCurrentParkEntity()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Rotate);

        // Blocks under the old footprint are removed before the footprint turns.
        currentParkEntity.RemoveUnderbuildingWorldBlocks(worldObject);
        currentParkEntity.Rotate();
        int newRotationDegrees = (int)currentParkEntity.GetRotation() * 90;
        Quaternion newRotation = Quaternion.Euler(0f, newRotationDegrees, 0f);
        peTween = currentParkEntity.visualComponentsParent.transform.DORotate(newRotation.eulerAngles, TWEEN_TIME, RotateMode.Fast).SetEase(TWEEN_TYPE);
        SnapParkEntityPosition(true);
        InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
    }

    /// <summary>
    /// Restores the pre-edit rotation on the entity and tweens its visuals back; cancel snaps the
    /// position afterwards.
    /// </summary>
    private void RotateBackToPreviousRotation()
    {
        int newRotationDegrees = (int)beforeEditRotation * 90;
        currentParkEntity.SetRotation(beforeEditRotation);
        Vector3 newRot = Quaternion.Euler(0f, newRotationDegrees, 0f).eulerAngles;
        peTween = currentParkEntity.visualComponentsParent.transform.DORotate(newRot, TWEEN_TIME, RotateMode.Fast).SetEase(TWEEN_TYPE);
    }

    public float GetParkExpansionsValue()
    {
        return parkExpansionManager.GetParkExpansionsValue();
    }

    /// <summary>
    /// At or above the database cap, shows the max-entities tooltip once (not again while it is
    /// open) and reports true so the build is refused.
    /// </summary>
    private bool IsAtParkEntityLimit()
    {
        if (ParkManager.currentPark.GetTotalParkEntitiesAmount() >= ParkDatabase.maxNumberOfEntities)
        {
            if (!ViewManager.Instance.IsActiveView(ViewID.PARK_EDITOR_TOOLTIP_VIEW_ID))
            {
                ViewManager.Instance.AddView(ViewID.PARK_EDITOR_TOOLTIP_VIEW_ID,
                    Localization.Instance.GetLocalizedString("park_editor__error__max_entities_reached"));
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps the footprint inside the world on each axis: with worldSize 64 and width 3, x = -2
    /// becomes 0 and x = 63 becomes 61.
    /// </summary>
    private Point ClampGridPoint(Point gridPoint, Point additionalConstraint)
    {
        Point clampedPoint = gridPoint;
        int worldSize = worldObject.WorldSize;
        if (clampedPoint.x < 0)
        {
            clampedPoint.x = 0;
        }
        else if (clampedPoint.x >= worldSize - additionalConstraint.x)
        {
            clampedPoint.x = worldSize - additionalConstraint.x;
        }

        if (clampedPoint.y < 0)
        {
            clampedPoint.y = 0;
        }
        else if (clampedPoint.y >= worldSize - additionalConstraint.y)
        {
            clampedPoint.y = worldSize - additionalConstraint.y;
        }

        return clampedPoint;
    }

    /// <summary>
    /// The editor view is updated only when validity or safety actually changes, not on every drag
    /// step.
    /// </summary>
    private void CheckForValidityChange(bool newPositionIsValid, bool newPositionIsSafe)
    {
        if (isValidPlacement != newPositionIsValid || isSafePlacement != newPositionIsSafe)
        {
            isValidPlacement = newPositionIsValid;
            isSafePlacement = newPositionIsSafe;
            ParkEditorView.ParkEditorViewCommandObject viewCommand;
            viewCommand = new ParkEditorView.ParkEditorViewCommandObject()
            {
                type = ParkEditorView.ParkEditorViewCommand.UpdatePlacementValidity,
                placementValidity = isValidPlacement,
                placementSafety = isSafePlacement
            };
            ViewManager.Instance.UpdateView(ViewID.ParkEditorView, viewCommand);
        }
    }

    /// <summary>
    /// Closes the info panel only when it is active.
    /// </summary>
    private void CloseInfoPanelView()
    {
        if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
        {
            InfoPanelView.InfoPanelViewCommandStruct infoPanelCloseCommand = new InfoPanelView.InfoPanelViewCommandStruct();
            infoPanelCloseCommand.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
            ViewManager.Instance.UpdateView(ViewID.InfoPanelView, infoPanelCloseCommand);
        }
    }

    /// <summary>
    /// UnselectCurrentParkEntity runs last because it still needs currentParkEntity to stop its
    /// highlight and influence view.
    /// </summary>
    private void ResetAllFlagsAndReferences()
    {
        inBuildMenu = false;
        inConstructionMode = false;
        inCoasterBuilderMode = false;
        inTerraformMode = false;
        inColorVariationMode = false;
        inDrawPathMode = false;
        inDrawFenceMode = false;
        currentlyPaintingPath = false;
        currentlyPaintingFence = false;
        paintingLocked = true;
        isValidPlacement = false;
        isSafePlacement = false;
        movingParkEntity = false;
        editingExistingParkEntity = false;
        textureToPaint = ParkConstants.TileTextureType.Path;
        peMoveInputStartPosition = Vector3.zero;
        startingPEGridPosition = Point.zero;
        currentGridPosition = Point.zero;
        currentGridDist = Point.zero;
        beforeEditRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
        beforeEditGridPosition = Point.zero;
        currentDistanceBetweenPEAndInput = Vector3.zero;
        UnselectCurrentParkEntity();
    }
}
