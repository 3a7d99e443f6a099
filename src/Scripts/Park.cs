/*
 * Keeps the in-memory registry of everything placed in the park and drives how the park scene is
 * shown around it. Each entity is held in three collections at once: a flat list, lists keyed by
 * identification name, and lists keyed by card type, plus a running count. AddEntity and
 * RemoveEntity keep these in step, adjust red badges and achievements, and mark the cached
 * mechanic booth coverage dirty. The rest switches between static and day-night lights, tints the
 * surroundings, plays the entry intro through coroutines, and hides or restores objects when
 * leaving the park or entering another mode. Events registered in the constructor trigger these
 * changes, and SavePark only writes after LoadPark has run.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Engine.Spawner;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Park : MonoBehaviour, IEventObserver
{
    /// <summary>
    /// Tag looked up once in Awake to find the surroundings object that TintParkSurroundings
    /// recolours.
    /// </summary>
    private const string TAG_PARK_SURROUNDINGS = "ParkSurroundings";

    /// <summary>
    /// Any renderer whose tag contains this text is left untouched by the surroundings tint.
    /// </summary>
    private const string TAG_VFX_MARKER = "VFX";

    /// <summary>
    /// State played on the intro, cinemascope and day-night animators when they start.
    /// </summary>
    private const string ANIMATION_ENTRY_STATE_NAME = "Entry";

    /// <summary>
    /// The intro coroutine polls the camera animator until it reaches this state.
    /// </summary>
    private const string ANIMATION_FINISHED_STATE_NAME = "Finished";

    /// <summary>
    /// Resources path of the peep variations asset assigned to the spawner created in Awake.
    /// </summary>
    private const string DEMO_VARIATIONS_PATH = "DemoPeepVariations";

    private const string PEEP_SPAWNER_NAME = "PeepSpawner";

    /// <summary>
    /// New entities are inserted at the front and saved ones are appended, so the list runs
    /// newest-placed first, then load order.
    /// </summary>
    private List<ParkEntity> parkEntities;

    /// <summary>
    /// Keyed by identificationName; RemoveEntity drops a key once its list is empty.
    /// </summary>
    private Dictionary<string, List<ParkEntity>> parkEntitiesById;

    /// <summary>
    /// Keyed by card type; unlike the by-id map, a type's list stays in the map after its last
    /// entity is removed.
    /// </summary>
    private Dictionary<CardTypeEnum, List<ParkEntity>> parkEntitiesByType;

    /// <summary>
    /// Raised and lowered together with the lists, so it matches parkEntities.Count without
    /// recounting.
    /// </summary>
    private int parkEntitiesCount;

    [SerializeField]
    private ParkEntrance parkEntrance;

    [SerializeField]
    private GameObject staticLightGameObject;

    [SerializeField]
    private Animator dayNightLightsAnimator;

    [SerializeField]
    private DayNightCycleController dayNightCycleController;

    [SerializeField]
    private Animator cameraIntroAnimator;

    [SerializeField]
    private Animator cinemascopeAnimator;

    [SerializeField]
    private GameObject[] turnedOffWhenAwayFromPark;

    /// <summary>
    /// Snapshot of each object's activeSelf taken by PrepareToGoAwayFromPark and consumed, then
    /// cleared, by GoToPark.
    /// </summary>
    private bool[] turnedOffWhenAwayFromParkActiveState;

    [SerializeField]
    private GameObject[] turnedOffForDifferentModes;

    /// <summary>
    /// Same snapshot pattern as above, filled when a building or heatmap mode starts and cleared
    /// when it ends.
    /// </summary>
    private bool[] turnedOffForDifferentModesActiveState;

    [SerializeField]
    private GameObject snowParticle;

    [SerializeField]
    private GameObject marketingPlane;

    /// <summary>
    /// Ambient light saved in PrepareToGoAwayFromPark and written back in GoToPark.
    /// </summary>
    private Color ambientLightColor;

    private GameObject parkSurroundings;

    private GameObject peepSpawnerGO;

    private PeepSpawner peepSpawner;

    /// <summary>
    /// Set by LoadPark; SavePark refuses to write while it is false.
    /// </summary>
    private bool isLoaded;

    /// <summary>
    /// Set by every add or remove; public so other code can force GetMechanicBoothCoverage to
    /// recompute.
    /// </summary>
    public bool mechanicBoothCoverageDirty = true;

    /// <summary>
    /// Last computed coverage ratio, valid only while the dirty flag is false.
    /// </summary>
    private float mechanicBoothCoverage = -1f;

    /// <summary>
    /// Registration happens at construction and is undone in Dispose with the same five event
    /// types.
    /// </summary>
    public Park()
    {
        IsCurrentlyInPark = false;
        EventSystem.Register(this, typeof(NatureEvents), typeof(LocalizationEvent), typeof(SeasonalEvent), typeof(GameStateEvent), typeof(TutorialEvent));
    }

    /// <summary>
    /// Becomes true only when the intro coroutine finishes, and false again on ParkLoading or
    /// ParkExited.
    /// </summary>
    public bool IsCurrentlyInPark
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns the cached component; if that compares null, it re-reads the component from the
    /// spawner GameObject, and returns null once that object is gone.
    /// </summary>
    public PeepSpawner PeepSpawner
    {
        get {
            if (peepSpawner == null)
            {
                if (peepSpawnerGO == null)
                {
                    return null;
                }
                peepSpawner = peepSpawnerGO.GetComponent<PeepSpawner>();
            }
            return peepSpawner;
        }
    }

    /// <summary>
    /// The collections must exist before any entity is added, so they are created here before the
    /// park is handed to ParkManager.
    /// </summary>
    private void Awake()
    {
        parkEntities = new List<ParkEntity>();
        parkEntitiesById = new Dictionary<string, List<ParkEntity>>();
        parkEntitiesByType = new Dictionary<CardTypeEnum, List<ParkEntity>>();
        parkEntitiesCount = 0;
        ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();
        // Replaces the serialized reference with a scene instance, which EnterPark later reparents
        // under the main canvas.
        cinemascopeAnimator = UnityEngine.Object.Instantiate(cinemascopeAnimator);
        ParkManager.SetPark(this);
        peepSpawnerGO = new GameObject();
        peepSpawnerGO.name = PEEP_SPAWNER_NAME;
        peepSpawnerGO.transform.position = Vector2.zero;
        PeepSpawner peepSpawner = peepSpawnerGO.AddComponent<PeepSpawner>();
        peepSpawner.peepVariations = Resources.Load<DemoPeepVariations>(DEMO_VARIATIONS_PATH);
        this.peepSpawner = peepSpawner;
        parkEntrance.InitializeParkEntrance();
        parkSurroundings = GameObject.FindWithTag(TAG_PARK_SURROUNDINGS);
        // Day-night lighting turns on only at or above the minimum player level; otherwise
        // SetDayNightCyclesEnabled leaves the park in static light mode.
        SetDayNightCyclesEnabled(Account.Instance.PlayerLevel >= ParkConstants.MinPlayerLevelForDayAndNightCycles);
    }

    private void Start()
    {
        // Snow is applied once here and afterwards only in response to SeasonalEvent.
        EnableSeasonal();
        if (!TutorialManager.Instance.IsSequenceCompleted(1))
        {
            // The marketing plane stays hidden until the Tutorial event carrying "Sequence1"
            // arrives.
            SetMarketingPlaneVisibility(enable: false);
        }
    }

    /// <summary>
    /// Entities restored from a save are appended and skip the red badge and achievement updates.
    /// </summary>
    public void AddEntityFromSavedData(ParkEntity parkEntity)
    {
        AddEntity(parkEntity, isNewEntity: false);
    }

    /// <summary>
    /// Entities placed now go to the front and update achievements; fromSwap additionally skips the
    /// red badge check.
    /// </summary>
    public void AddEntity(ParkEntity parkEntity, bool fromSwap = false)
    {
        AddEntity(parkEntity, isNewEntity: true, fromSwap);
    }

    /// <summary>
    /// An entity already in its type list is ignored, so a repeated add changes nothing. For new,
    /// non-swap entities, IsNewCard is read before and after the entity enters the by-id map; if it
    /// turns from new to not new, one red badge is removed.
    /// </summary>
    private void AddEntity(ParkEntity parkEntity, bool isNewEntity, bool fromSwap = false)
    {
        bool wasNewCard = false;
        if (!fromSwap && isNewEntity)
        {
            Card card = parkEntity.parkEntityData.GetCard();
            if (card != null)
            {
                wasNewCard = card.IsNewCard();
            }
        }
        List<ParkEntity> entitiesOfType = null;
        CardTypeEnum cardType = parkEntity.parkEntityData.cardType;
        // A missing type yields null here, and a fresh list is created and stored back further
        // down.
        parkEntitiesByType.TryGetValue(parkEntity.parkEntityData.cardType, out entitiesOfType);
        if (entitiesOfType == null)
        {
            entitiesOfType = new List<ParkEntity>();
        }
        else if (entitiesOfType.Contains(parkEntity))
        {
            // The duplicate check returns before any map changes, so the by-id map and the count
            // stay consistent.
            return;
        }
        if (!parkEntitiesById.ContainsKey(parkEntity.parkEntityData.identificationName))
        {
            parkEntitiesById.Add(parkEntity.parkEntityData.identificationName, new List<ParkEntity>());
        }
        parkEntitiesById[parkEntity.parkEntityData.identificationName].Add(parkEntity);
        if (!fromSwap && isNewEntity)
        {
            Card card = parkEntity.parkEntityData.GetCard();
            if (card != null && wasNewCard && !card.IsNewCard())
            {
                ParkEntitySelectionView.AddRedBadges(parkEntity.parkEntityData, -1);
            }
        }
        if (isNewEntity)
        {
            // Inserting at index 0 keeps both lists ordered most recent first for entities placed
            // during play.
            parkEntities.Insert(0, parkEntity);
            entitiesOfType.Insert(0, parkEntity);
        }
        else
        {
            parkEntities.Add(parkEntity);
            entitiesOfType.Add(parkEntity);
        }
        // Needed when the list was just created; for an existing type it stores the same list
        // again.
        parkEntitiesByType[cardType] = entitiesOfType;
        parkEntitiesCount++;
        mechanicBoothCoverageDirty = true;
        if (isNewEntity)
        {
            // Loaded entities are skipped so restoring a save does not count them toward
            // achievements again.
            AchievementManager.Instance.UpdateAchievementLists(parkEntity, isAdding: true);
        }
    }

    /// <summary>
    /// Entities missing from their type list are ignored. Removal mirrors AddEntity in reverse: the
    /// by-id entry, then a red badge back if the card is still new (unless swapping), then both
    /// lists. Achievements are updated on every removal, swaps included.
    /// </summary>
    public void RemoveEntity(ParkEntity parkEntity, bool fromSwap = false)
    {
        List<ParkEntity> entitiesOfType = null;
        CardTypeEnum cardType = parkEntity.parkEntityData.cardType;
        parkEntitiesByType.TryGetValue(parkEntity.parkEntityData.cardType, out entitiesOfType);
        if (entitiesOfType == null || !entitiesOfType.Contains(parkEntity))
        {
            return;
        }
        // The indexer throws KeyNotFoundException if the id is absent, so this relies on AddEntity
        // having filled both maps together.
        parkEntitiesById[parkEntity.parkEntityData.identificationName].Remove(parkEntity);
        if (parkEntitiesById[parkEntity.parkEntityData.identificationName].Count == 0)
        {
            parkEntitiesById.Remove(parkEntity.parkEntityData.identificationName);
        }
        if (!fromSwap)
        {
            Card card = parkEntity.parkEntityData.GetCard();
            if (card != null && card.IsNewCard())
            {
                ParkEntitySelectionView.AddRedBadges(parkEntity.parkEntityData, 1);
            }
        }
        parkEntities.Remove(parkEntity);
        entitiesOfType.Remove(parkEntity);
        parkEntitiesByType[cardType] = entitiesOfType;
        parkEntitiesCount--;
        mechanicBoothCoverageDirty = true;
        AchievementManager.Instance.UpdateAchievementLists(parkEntity, isAdding: false);
    }

    /// <summary>
    /// Destroys the spawner, drops all collections and unregisters the events added in the
    /// constructor. Afterwards the list getters return empty lists.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.Destroy(peepSpawnerGO);
        peepSpawnerGO = null;
        parkEntities = null;
        parkEntitiesById = null;
        parkEntitiesByType = null;
        parkEntitiesCount = 0;
        ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();
        parkEntrance.Dispose();
        parkEntrance = null;
        EventSystem.Unregister(this, typeof(NatureEvents), typeof(LocalizationEvent), typeof(SeasonalEvent), typeof(GameStateEvent), typeof(TutorialEvent));
    }

    /// <summary>
    /// Returns a copy, so callers can iterate while entities are added or removed.
    /// </summary>
    public List<ParkEntity> GetParkEntitiesAsList()
    {
        if (parkEntities != null)
        {
            return new List<ParkEntity>(parkEntities);
        }
        return new List<ParkEntity>();
    }

    public List<ParkEntity> GetParkEntitiesById(string id)
    {
        if (parkEntitiesById != null && parkEntitiesById.ContainsKey(id))
        {
            return new List<ParkEntity>(parkEntitiesById[id]);
        }
        return new List<ParkEntity>();
    }

    public List<ParkEntity> GetParkEntitiesByType(CardTypeEnum type)
    {
        if (parkEntitiesByType != null && parkEntitiesByType.ContainsKey(type))
        {
            return new List<ParkEntity>(parkEntitiesByType[type]);
        }
        return new List<ParkEntity>();
    }

    /// <summary>
    /// Returns the live map, not a copy, so changes made through it alter the registry without
    /// updating the count or coverage flag.
    /// </summary>
    public Dictionary<CardTypeEnum, List<ParkEntity>> GetParkEntitiesMap()
    {
        return parkEntitiesByType;
    }

    public List<ParkEntity> GetAllDecorations()
    {
        return GetParkEntitiesByType(CardTypeEnum.Prop);
    }

    /// <summary>
    /// Result order is Blueprint, then BYO, then FlatRide, each newest first within its type.
    /// </summary>
    public List<ParkEntity> GetAllRides()
    {
        List<ParkEntity> rides = GetParkEntitiesByType(CardTypeEnum.Blueprint);
        rides.AddRange(GetParkEntitiesByType(CardTypeEnum.BYO));
        rides.AddRange(GetParkEntitiesByType(CardTypeEnum.FlatRide));
        return rides;
    }

    public List<ParkEntity> GetAllBYOCoasters()
    {
        return GetParkEntitiesByType(CardTypeEnum.BYO);
    }

    public List<ParkEntity> GetAllMechanicalBooths()
    {
        List<ParkEntity> mechanicalBooths = GetParkEntitiesByType(CardTypeEnum.Utilities);
        // Walks backwards so removing an item never shifts an index still to be visited.
        for (int i = mechanicalBooths.Count - 1; i >= 0; i--)
        {
            if (!ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth(mechanicalBooths[i]))
            {
                mechanicalBooths.Remove(mechanicalBooths[i]);
            }
        }
        return mechanicalBooths;
    }

    public List<ParkEntity> GetAllBathrooms()
    {
        List<ParkEntity> bathrooms = GetParkEntitiesByType(CardTypeEnum.Utilities);
        // Same backward filter as the booth list, keeping only bathroom booths.
        for (int i = bathrooms.Count - 1; i >= 0; i--)
        {
            if (!ParkEntityIdentityHelper.IsParkEntityBathroomBooth(bathrooms[i]))
            {
                bathrooms.Remove(bathrooms[i]);
            }
        }
        return bathrooms;
    }

    /// <summary>
    /// Builds a new map with a new ParkEntity per entity, skipping types whose list is empty. The
    /// lock only serialises this against other code that locks on the same Park.
    /// </summary>
    public Dictionary<CardTypeEnum, List<ParkEntity>> CopyParkEntities()
    {
        lock (this)
        {
            Dictionary<CardTypeEnum, List<ParkEntity>> entitiesByTypeCopy = new Dictionary<CardTypeEnum, List<ParkEntity>>();
            using (Dictionary<CardTypeEnum, List<ParkEntity>>.Enumerator enumerator = parkEntitiesByType.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<CardTypeEnum, List<ParkEntity>> current = enumerator.Current;
                    List<ParkEntity> entitiesOfType = current.Value;
                    if (entitiesOfType != null && entitiesOfType.Count > 0)
                    {
                        List<ParkEntity> entitiesCopy = new List<ParkEntity>();
                        for (int i = 0; i < entitiesOfType.Count; i++)
                        {
                            ParkEntity parkEntity = new ParkEntity(entitiesOfType[i]);
                            // Presimulation values are reset on the copy's BasicBrick, when it has
                            // one.
                            BasicBrick brick = parkEntity.construction.GetBrick<BasicBrick>();
                            if (brick != null)
                            {
                                brick.ResetPresimulationValues();
                            }
                            entitiesCopy.Add(parkEntity);
                        }
                        entitiesByTypeCopy[current.Key] = entitiesCopy;
                    }
                }
                return entitiesByTypeCopy;
            }
        }
    }

    public int GetTotalParkEntitiesAmount()
    {
        return parkEntitiesCount;
    }

    /// <summary>
    /// Counts rides whose DecoratedBrick DecoValue is at least the given percent; rides without
    /// that brick never count. With 50 and values 40, 50 and 75, the result is 2.
    /// </summary>
    public int GetRidesCountWithAverageDecoration(int percentToCompare)
    {
        int decoratedRidesCount = 0;
        List<ParkEntity> allRides = GetAllRides();
        int count = allRides.Count;
        for (int i = 0; i < count; i++)
        {
            DecoratedBrick brick = allRides[i].construction.GetBrick<DecoratedBrick>();
            if (brick != null && brick.DecoValue >= (float)percentToCompare)
            {
                decoratedRidesCount++;
            }
        }
        return decoratedRidesCount;
    }

    public ParkEntrance GetParkEntrance()
    {
        return parkEntrance;
    }

    /// <summary>
    /// If LoadPark has not run on this park, the game is closed with a localized error instead of
    /// saving.
    /// </summary>
    public void SavePark()
    {
        if (!isLoaded)
        {
            ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "Park:SavePark");
        }
        else
        {
            SaveData<Park, ParkSaveData>.CreateSaveDataObject(this).Save();
        }
    }

    public ParkSaveData LoadPark()
    {
        // The flag is set before the read, so SavePark is allowed afterwards whatever the read
        // returns.
        isLoaded = true;
        return SaveData<Park, ParkSaveData>.LoadSaveData();
    }

    /// <summary>
    /// Static lights are switched on before tinting, with _Toggle set to 0 and the given colour.
    /// </summary>
    public void TintParkSurroundings(Color colorToTint)
    {
        SetStaticLightMode(staticLightMode: true);
        SetParkSurroundingsTintColorAndLevel(colorToTint, 0f);
    }

    /// <summary>
    /// Reverses the tint in the opposite order: _Toggle back to 1 with white, then day-night lights
    /// again.
    /// </summary>
    public void RemoveParkSurroundingsTint()
    {
        SetParkSurroundingsTintColorAndLevel(Color.white, 1f);
        SetStaticLightMode(staticLightMode: false);
    }

    private void SetParkSurroundingsTintColorAndLevel(Color colorToTint, float level)
    {
        if (!(parkSurroundings != null))
        {
            return;
        }
        Renderer[] renderers = parkSurroundings.GetComponentsInChildren<Renderer>();
        if (renderers == null)
        {
            return;
        }
        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer renderer = renderers[i];
            // Matches any tag containing the marker text, not only an exact tag.
            if (!renderer.gameObject.tag.Contains(TAG_VFX_MARKER))
            {
                renderer.material.SetFloat("_Toggle", level);
                renderer.material.SetColor("_Color", colorToTint);
            }
        }
    }

    /// <summary>
    /// Enabling restarts the animator from its entry state; either way the light sets are swapped
    /// to match.
    /// </summary>
    public void SetDayNightCyclesEnabled(bool dayNightCyclesEnabled)
    {
        if (dayNightLightsAnimator != null)
        {
            dayNightLightsAnimator.enabled = dayNightCyclesEnabled;
            if (dayNightCyclesEnabled)
            {
                dayNightLightsAnimator.Play(ANIMATION_ENTRY_STATE_NAME);
            }
        }
        SetStaticLightMode(!dayNightCyclesEnabled);
    }

    /// <summary>
    /// Static mode turns the static lights on and the day-night lights off, and the reverse
    /// otherwise. Only the day-night lookup includes inactive children.
    /// </summary>
    public void SetStaticLightMode(bool staticLightMode)
    {
        if (staticLightGameObject != null)
        {
            SetLightsActive(staticLightGameObject.GetComponentsInChildren<Light>(), staticLightMode);
        }
        if (dayNightLightsAnimator != null)
        {
            SetLightsActive(dayNightLightsAnimator.gameObject.GetComponentsInChildren<Light>(includeInactive: true), !staticLightMode);
        }
    }

    private void SetLightsActive(Light[] lights, bool isActive)
    {
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = isActive;
        }
    }

    /// <summary>
    /// With both animators present, the intro and cinemascope play and a coroutine waits for the
    /// end. ParkBeingEntered is sent at once either way, but ParkEntered and IsCurrentlyInPark
    /// follow only from that coroutine.
    /// </summary>
    public void EnterPark()
    {
        if (cameraIntroAnimator != null && cinemascopeAnimator != null)
        {
            cameraIntroAnimator.enabled = true;
            cameraIntroAnimator.Play(ANIMATION_ENTRY_STATE_NAME);
            // worldPositionStays false keeps the overlay's local layout when it moves under the
            // canvas.
            cinemascopeAnimator.transform.SetParent(ViewManager.Instance.GetMainCanvas().transform, worldPositionStays: false);
            cinemascopeAnimator.enabled = true;
            cinemascopeAnimator.Play(ANIMATION_ENTRY_STATE_NAME);
            CoroutineRunner.RunCoroutine(StopCameraMoveAndCinemascopeWhenDone());
        }
        EventSystem.Dispatch(GameStateEvent.ParkBeingEntered, null);
    }

    /// <summary>
    /// Polls once per frame until the camera animator reaches Finished or stops being active and
    /// enabled. It then disables both animators, detaches the overlay, announces ParkEntered and
    /// starts the inventory check.
    /// </summary>
    private IEnumerator StopCameraMoveAndCinemascopeWhenDone()
    {
        while (cameraIntroAnimator.isActiveAndEnabled && !cameraIntroAnimator.GetCurrentAnimatorStateInfo(0).IsName(ANIMATION_FINISHED_STATE_NAME))
        {
            yield return null;
        }
        cameraIntroAnimator.enabled = false;
        cinemascopeAnimator.enabled = false;
        cinemascopeAnimator.transform.SetParent(null);
        EventSystem.Dispatch(GameStateEvent.ParkEntered, null);
        IsCurrentlyInPark = true;
        CoroutineRunner.RunCoroutine(CheckCardInventoryConsistency());
    }

    /// <summary>
    /// Three seconds after entry, any park entity whose id has no owned card gets a new Card built
    /// from its data with 1, and the selection view is flagged to reorder and recompute badges. It
    /// works on a snapshot, so entities added meanwhile are not checked.
    /// </summary>
    private IEnumerator CheckCardInventoryConsistency()
    {
        yield return new WaitForSeconds(3f);
        CardInventory cardInventory = CardInventory.Instance;
        List<ParkEntity> parkEntities = GetParkEntitiesAsList();
        int count = parkEntities.Count;
        for (int i = 0; i < count; i++)
        {
            BaseCardData parkEntityData = parkEntities[i].parkEntityData;
            Card card = cardInventory.GetOwnedCardById(parkEntityData.identificationName);
            if (card == null)
            {
                card = new Card(parkEntityData, 1);
                cardInventory.AddCard(card);
                ParkEntitySelectionView.SetNeedCardsReorderingNextTime();
                ParkEntitySelectionView.SetNeedRedBadgesComputationNextTime();
            }
            // Yields after every tenth entity past the first: entities 0 to 10 run in the first
            // frame, 11 to 20 in the next.
            if (i != 0 && i % 10 == 0)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Hides the HUD, canvas, entrance and static lights, records and turns off the listed objects,
    /// and saves the ambient light. It must be paired with GoToPark: a second call first would
    /// record already-hidden states, which GoToPark would then restore as off.
    /// </summary>
    public void PrepareToGoAwayFromPark()
    {
        ViewManager viewManager = ViewManager.Instance;
        viewManager.GetStayAliveView<MainHUDView>((int)ViewID.MainHUDView).ViewLostFocus();
        viewManager.GetMainCanvas().gameObject.SetActive(value: false);
        parkEntrance.gameObject.SetActive(value: false);
        SetStaticLightMode(staticLightMode: true);
        // Static mode is set before the static light object is deactivated, so the day-night
        // lights are already off.
        staticLightGameObject.SetActive(value: false);
        if (turnedOffWhenAwayFromPark != null && turnedOffWhenAwayFromPark.Length > 0)
        {
            turnedOffWhenAwayFromParkActiveState = new bool[turnedOffWhenAwayFromPark.Length];
            for (int i = 0; i < turnedOffWhenAwayFromPark.Length; i++)
            {
                if (turnedOffWhenAwayFromPark[i] != null)
                {
                    turnedOffWhenAwayFromParkActiveState[i] = turnedOffWhenAwayFromPark[i].activeSelf;
                    if (turnedOffWhenAwayFromParkActiveState[i])
                    {
                        turnedOffWhenAwayFromPark[i].SetActive(value: false);
                    }
                }
            }
        }
        ambientLightColor = RenderSettings.ambientLight;
    }

    /// <summary>
    /// Undoes PrepareToGoAwayFromPark. Objects are restored only when a snapshot of matching length
    /// exists, and clearing it keeps a repeated call from restoring again.
    /// </summary>
    public void GoToPark()
    {
        ViewManager viewManager = ViewManager.Instance;
        viewManager.GetStayAliveView<MainHUDView>((int)ViewID.MainHUDView).ViewGainedFocus();
        viewManager.GetMainCanvas().gameObject.SetActive(value: true);
        parkEntrance.gameObject.SetActive(value: true);
        staticLightGameObject.SetActive(value: true);
        SetStaticLightMode(staticLightMode: false);
        if (turnedOffWhenAwayFromPark != null && turnedOffWhenAwayFromParkActiveState != null && turnedOffWhenAwayFromPark.Length == turnedOffWhenAwayFromParkActiveState.Length)
        {
            for (int i = 0; i < turnedOffWhenAwayFromPark.Length; i++)
            {
                if (turnedOffWhenAwayFromPark[i] != null)
                {
                    turnedOffWhenAwayFromPark[i].SetActive(turnedOffWhenAwayFromParkActiveState[i]);
                }
            }
            turnedOffWhenAwayFromParkActiveState = null;
        }
        RenderSettings.ambientLight = ambientLightColor;
    }

    /// <summary>
    /// Reports daytime when no cycle controller is assigned.
    /// </summary>
    public bool IsNightTime()
    {
        return dayNightCycleController != null && dayNightCycleController.IsNightTime;
    }

    /// <summary>
    /// Fraction of rides whose BreakableBrick has a positive DurabilityBonusValue, cached until the
    /// dirty flag is set. With 4 rides and 3 covered the result is 0.75. With no rides it returns
    /// -1 without caching.
    /// </summary>
    public float GetMechanicBoothCoverage()
    {
        if (!mechanicBoothCoverageDirty)
        {
            return mechanicBoothCoverage;
        }
        List<ParkEntity> allRides = GetAllRides();
        if (allRides.Count == 0)
        {
            return -1f;
        }
        float coveredRidesCount = 0f;
        for (int i = 0; i < allRides.Count; i++)
        {
            ParkEntity parkEntity = allRides[i];
            BreakableBrick brick = parkEntity.construction.GetBrick<BreakableBrick>();
            if (brick != null && brick.DurabilityBonusValue > 0)
            {
                coveredRidesCount += 1f;
            }
        }
        // Only add, remove and outside writes to the public flag invalidate this; a change in a
        // ride's bonus alone does not.
        mechanicBoothCoverageDirty = false;
        mechanicBoothCoverage = coveredRidesCount / (float)allRides.Count;
        return mechanicBoothCoverage;
    }

    /// <summary>
    /// Dispatches on the event's enum type: day-night changes relight the entrance, language
    /// changes rename entities over several frames, seasonal events toggle snow, mode events hide
    /// or restore objects, and the tutorial "Sequence1" shows the marketing plane.
    /// </summary>
    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is NatureEvents)
        {
            if ((NatureEvents)gameEvent == NatureEvents.DayNightTimeChanged)
            {
                CoroutineRunner.RunCoroutine(SetParkEntranceNightLighsState());
            }
        }
        else if (gameEvent is LocalizationEvent)
        {
            if ((LocalizationEvent)gameEvent == LocalizationEvent.LanguageChanged)
            {
                CoroutineRunner.RunCoroutine(LocalizeParkEntitiesNames());
            }
        }
        else if (gameEvent is SeasonalEvent)
        {
            switch ((SeasonalEvent)gameEvent)
            {
                case SeasonalEvent.DisableSeasonal:
                    DisableSeasonal();
                    break;
                case SeasonalEvent.EnableSeasonal:
                    EnableSeasonal();
                    break;
            }
        }
        else if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent)gameEvent)
            {
                case GameStateEvent.CoasterBuildingState:
                case GameStateEvent.HeatmapsState:
                    DifferentParkModeEntered();
                    break;
                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                    DifferentParkModeExited();
                    break;
                case GameStateEvent.ParkLoading:
                // Both loading and leaving clear the flag set at the end of the intro.
                case GameStateEvent.ParkExited:
                    IsCurrentlyInPark = false;
                    break;
            }
        }
        else if (gameEvent is TutorialEvent && (TutorialEvent)gameEvent == TutorialEvent.Tutorial)
        {
            string tutorialData = data as string;
            if (tutorialData != null && tutorialData == "Sequence1")
            {
                SetMarketingPlaneVisibility(enable: true);
            }
        }
    }

    /// <summary>
    /// Snow shows only for the "Xmas" seasonal with effects not disabled; otherwise it is switched
    /// off, so this also hides it.
    /// </summary>
    private void EnableSeasonal()
    {
        // Unity's bool conversion is also false for a destroyed object.
        if ((bool)snowParticle)
        {
            if (SeasonalManager.Instance.Seasonal == "Xmas" && !SeasonalManager.Instance.IsSeasonalFXDisabled)
            {
                snowParticle.SetActive(value: true);
            }
            else
            {
                snowParticle.SetActive(value: false);
            }
        }
    }

    private void DisableSeasonal()
    {
        if ((bool)snowParticle)
        {
            snowParticle.SetActive(value: false);
        }
    }

    private void SetMarketingPlaneVisibility(bool enable)
    {
        if (marketingPlane != null)
        {
            marketingPlane.SetActive(enable);
        }
    }

    /// <summary>
    /// Sets _NightLights to 1 at night and 0 otherwise on each entrance renderer, one renderer per
    /// frame. Night is read through ParkManager.currentPark rather than this instance.
    /// </summary>
    private IEnumerator SetParkEntranceNightLighsState()
    {
        if (parkEntrance != null)
        {
            float nightLightsToggle = (!(ParkManager.currentPark != null) || !ParkManager.currentPark.IsNightTime()) ? 0f : 1f;
            Renderer[] renderers = parkEntrance.GetComponentsInChildren<Renderer>();
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].material.SetFloat("_NightLights", nightLightsToggle);
                    yield return null;
                }
            }
        }
    }

    private IEnumerator LocalizeParkEntitiesNames()
    {
        List<ParkEntity> parkEntities = GetParkEntitiesAsList();
        int count = parkEntities.Count;
        for (int i = 0; i < count; i++)
        {
            // Because 0 also passes this test, the first rename happens a frame later, then ten
            // per frame: 0 to 9, 10 to 19.
            if (i % 10 == 0)
            {
                yield return null;
            }
            parkEntities[i].SetParkEntityName();
        }
    }

    /// <summary>
    /// Records each listed object's active state and turns active ones off. Entering a second mode
    /// before exiting overwrites the snapshot with the hidden states.
    /// </summary>
    private void DifferentParkModeEntered()
    {
        if (turnedOffForDifferentModes != null && turnedOffForDifferentModes.Length > 0)
        {
            turnedOffForDifferentModesActiveState = new bool[turnedOffForDifferentModes.Length];
            for (int i = 0; i < turnedOffForDifferentModes.Length; i++)
            {
                if (turnedOffForDifferentModes[i] != null)
                {
                    turnedOffForDifferentModesActiveState[i] = turnedOffForDifferentModes[i].activeSelf;
                    if (turnedOffForDifferentModesActiveState[i])
                    {
                        turnedOffForDifferentModes[i].SetActive(value: false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Restores the recorded states only when the snapshot matches the array length, then clears it
    /// so a second exit does nothing.
    /// </summary>
    private void DifferentParkModeExited()
    {
        if (turnedOffForDifferentModes != null && turnedOffForDifferentModesActiveState != null && turnedOffForDifferentModes.Length == turnedOffForDifferentModesActiveState.Length)
        {
            for (int i = 0; i < turnedOffForDifferentModes.Length; i++)
            {
                if (turnedOffForDifferentModes[i] != null)
                {
                    turnedOffForDifferentModes[i].SetActive(turnedOffForDifferentModesActiveState[i]);
                }
            }
            turnedOffForDifferentModesActiveState = null;
        }
    }

    /// <summary>
    /// Calls the unload once per entity by identificationName, so ids shared by several entities
    /// are unloaded repeatedly.
    /// </summary>
    public void UnloadAssetBundlesPostLoad()
    {
        List<ParkEntity> parkEntitiesAsList = GetParkEntitiesAsList();
        int count = parkEntitiesAsList.Count;
        for (int i = 0; i < count; i++)
        {
            ResourceLoader.UnloadAssetBundle(parkEntitiesAsList[i].parkEntityData.identificationName, false);
        }
    }
}
