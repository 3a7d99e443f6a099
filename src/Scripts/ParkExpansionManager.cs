/*
 * Creates one ParkExpansion object per park database entry, positions it in world space, and keeps
 * its lock state in step with fences, icon markers, tint and night lights. The constructor reads
 * the saved lock states. It toggles fences for owned expansions, indexes locked ones in
 * notOwnedParkExpansions, and only then subscribes to the static buy event and to nature events;
 * Dispose tears this down. Purchases go through BuyParkExpansion, which checks adjacency and then
 * saves and notifies sound, analytics and missions. CheckParkExpansionsOwnership is a one-shot
 * pass that unlocks locked expansions already covered by owned park entities, then discards the
 * locked-expansion index so later calls do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using System.Linq;

public class ParkExpansionManager : IEventObserver
{
    private const string PARK_EXPANSION_PREFAB_PATH = "Environment/ParkExpansion";
    private const string PARK_EXPANSION_PARENT_OBJECT_NAME = "ParkExpansions";
    /// <summary>
    /// Width of one expansion in grid cells. CheckParkExpansionsOwnership derives from it the
    /// starting-area bounds (x from 16 up to 48, y below 32) and the span [key, key + 16) tested
    /// for each locked expansion.
    /// </summary>
    private static int PARK_EXPANSION_SIZE = 16;

    private FenceManager fenceManager;
    /// <summary>
    /// Indexed by ID minus one. A slot stays null when the database returns no data for that ID.
    /// </summary>
    private ParkExpansion[] parkExpansions;

    // Park Expansion X Axis => Items Index => Park Expansions[]
    private SortedList<int, SortedList<int, ParkExpansion>> notOwnedParkExpansions;
    /// <summary>
    /// Every expansion is parented here, so tinting can find all their renderers through it and
    /// Dispose can destroy them all by destroying it.
    /// </summary>
    private GameObject parkExpansionsParent;
    /// <summary>
    /// One entry per expansion, where ID 1 uses index 0. The entry for an expansion is what gets
    /// handed to the fence manager whenever that expansion changes ownership.
    /// </summary>
    private List<Point> parkExpansionSlotPositions = new List<Point>();
    public delegate void BuyExpansionEventHandler(int parkExpansionID);

    /// <summary>
    /// Static, so the event is shared by every manager instance. Outside code subscribes through
    /// the public add/remove accessor. This manager hooks its own handler in RegisterToEvents and
    /// removes it in UnregisterToEvents.
    /// </summary>
    private static event BuyExpansionEventHandler OnBuyExpansionButtonPressed;

    public static event BuyExpansionEventHandler onBuyExpansionButtenPress
    {
        add { OnBuyExpansionButtonPressed += value; }
        remove { OnBuyExpansionButtonPressed -= value; }
    }

    public ParkExpansionManager(World worldObject)
    {
        parkExpansionsParent = new GameObject(PARK_EXPANSION_PARENT_OBJECT_NAME);
        parkExpansionSlotPositions.Clear();
		// Xval, Yval
		parkExpansionSlotPositions.Add( new Point(0, 0));
		parkExpansionSlotPositions.Add( new Point(3, 0));
		parkExpansionSlotPositions.Add( new Point(0, 1));
		parkExpansionSlotPositions.Add( new Point(3, 1));
		parkExpansionSlotPositions.Add( new Point(0, 2));
		parkExpansionSlotPositions.Add( new Point(1, 2));
		parkExpansionSlotPositions.Add( new Point(2, 2));
		parkExpansionSlotPositions.Add( new Point(3, 2));
		parkExpansionSlotPositions.Add( new Point(0, 3));
		parkExpansionSlotPositions.Add( new Point(1, 3));
		parkExpansionSlotPositions.Add( new Point(2, 3));
		parkExpansionSlotPositions.Add( new Point(3, 3));

        notOwnedParkExpansions = new SortedList<int, SortedList<int, ParkExpansion>>();

        fenceManager = new FenceManager();
        // Fences must exist before the loop below, because owned expansions toggle their fences
        // during it.
        fenceManager.InitFences();

        // The loop assumes IDs run contiguously from 1 to Count. A gap in the database leaves a
        // null entry here.
        parkExpansions = new ParkExpansion[ParkDatabase.parkExpansions.Count];

        SortedList<int, ParkExpansion> currentParkExpansionLists;
        UnityEngine.Object parkExpansionManagerPrefab = Resources.Load(PARK_EXPANSION_PREFAB_PATH);

        // Load save data
        ParkExpansionManagerSaveData parkExpansionManagerSaveData = null;
        // Without save data, every expansion stays locked, and a fresh save object is written once
        // the loop ends.
        bool parkExpansionManagerSaveDataWasLoaded = true;
        parkExpansionManagerSaveData = ParkExpansionManagerSaveData.LoadSaveData();

        if (parkExpansionManagerSaveData == null)
        {
            parkExpansionManagerSaveDataWasLoaded = false;
        }

        // initialize
        for (int i = 0; i < ParkDatabase.parkExpansions.Count; i++)
		{
            // Because the ID is i + 1, array index i and slot index ID - 1 always point at the
            // same expansion.
            int parkExpansionID = i+1;
            ParkExpansionData parkExpansionData = ParkDatabase.GetParkExpansionDataByID(parkExpansionID);

            if (parkExpansionData == null)
            {
                continue;
            }

            bool isLocked = true;
            if (parkExpansionManagerSaveDataWasLoaded)
            {
                ParkExpansionSaveData parkExpansionSaveData = parkExpansionManagerSaveData.GetParkExpansionSaveDataByID(parkExpansionID);
                // An ID with no entry in an existing save counts as locked, just as it would with
                // no save at all.
                isLocked = parkExpansionSaveData == null || parkExpansionSaveData.isLocked;
            }

			int bottomLeftXIndex = parkExpansionData.bottomLeftXIndex;
			int bottomLeftYIndex = parkExpansionData.bottomLeftYIndex;

			int topRightXIndex = parkExpansionData.topRightXIndex;
			int topRightYIndex = parkExpansionData.topRightYIndex;

			List<WorldBlock> worldBlocks = new List<WorldBlock>();

            // Bounds are inclusive and blocks are collected column by column, x outer and y inner.
            // Corners (0,0) and (15,15) yield 256 blocks.
            for (int x = bottomLeftXIndex; x <= topRightXIndex; ++x)
            {
                for (int y = bottomLeftYIndex; y <= topRightYIndex; ++y)
                {
                    worldBlocks.Add(worldObject[x, y]);
                }
            }

			GameObject parkExpansionGO = Object.Instantiate(parkExpansionManagerPrefab) as GameObject;
			ParkExpansion parkExpansion = parkExpansionGO.GetComponent<ParkExpansion>();

            // The handler is given straight to the expansion here, in addition to being subscribed
            // to the static event in RegisterToEvents.
            parkExpansion.InitializeParkExpansion(parkExpansionData,
                                                  worldBlocks.ToArray(),
                                                  worldObject[bottomLeftXIndex, bottomLeftYIndex],
                                                  worldObject[topRightXIndex, topRightYIndex],
                                                  isLocked,
                                                  OnBuyExpansionButtonPressedHandler);

			// Grid indices are shifted so the world's middle index maps to the origin. With
			// WorldSize 64, this value is 32.
			int worldSize = worldObject.WorldSize / 2;

            // Integer halving picks the cell just right of centre for even spans. For corners 16
            // and 31: xFactor is 15 / 2 = 7, and the position is (31 - 7 - 32) * PARK_TILE_SIZE =
            // -8 tiles.
            int xFactor = (topRightXIndex - bottomLeftXIndex) / 2;
            int yFactor = (topRightYIndex - bottomLeftYIndex) / 2;

			int xPosInWorld = (topRightXIndex - xFactor - worldSize) * ParkConstants.PARK_TILE_SIZE;
			int yPosInWorld = (topRightYIndex - yFactor - worldSize) * ParkConstants.PARK_TILE_SIZE;			

			parkExpansionGO.transform.position = new Vector3(xPosInWorld, 0f, yPosInWorld);

			parkExpansions[i] = parkExpansion;

            // Every ID needs an entry in the twelve-entry slot list, so IDs must run from 1 to 12.
            Point parkExpansionSlotPosition = parkExpansionSlotPositions[parkExpansionID-1];

            // Owned expansions flip their fences right away. Locked ones are filed by bottom-left
            // x, then bottom-left y, so the ownership check can walk columns and rows in ascending
            // order.
            if (isLocked == false)
            {
                fenceManager.ToggleFences(parkExpansionSlotPosition);
            }
            else
            {
                if (notOwnedParkExpansions.ContainsKey(bottomLeftXIndex) == true)
                {
                    currentParkExpansionLists = notOwnedParkExpansions[bottomLeftXIndex];
                    // SortedList.Add throws on a duplicate key, so no two locked expansions may
                    // share a bottom-left corner.
                    currentParkExpansionLists.Add(bottomLeftYIndex, parkExpansion);

                    notOwnedParkExpansions[bottomLeftXIndex] = currentParkExpansionLists;
                }
                else
                {
                    currentParkExpansionLists = new SortedList<int, ParkExpansion>();
                    currentParkExpansionLists.Add(bottomLeftYIndex, parkExpansion);

                    notOwnedParkExpansions.Add(bottomLeftXIndex, currentParkExpansionLists);
                }                
            }

			// Parenting here is what lets SetParkExpansionsTintColorAndLevel and Dispose reach
			// this expansion.
			parkExpansionGO.transform.SetParent(parkExpansionsParent.transform);
        }

        if(parkExpansionManagerSaveDataWasLoaded == false)
        {
            // If on load we did not find any save data, lets make the new save data
            parkExpansionManagerSaveData = new ParkExpansionManagerSaveData();
            parkExpansionManagerSaveData.ForceSave();
        }

        // Subscribing last means button presses and nature events are only handled once every
        // expansion has been built.
        RegisterToEvents();
    }

    /// <returns><c>true</c>, if park expansion was bought, <c>false</c> otherwise.</returns>
    public bool BuyParkExpansion(int parkExpansionID)
    {
        // Returns null for an unknown ID, and the next line dereferences it without a check, so
        // the ID must belong to an existing expansion.
        ParkExpansion parkExpansion = GetParkExpansionDataByID(parkExpansionID);

        // A refused purchase returns false with no save, fence, sound, analytics or mission side
        // effects.
        if (parkExpansion.HasAdjacentUnlockedArea())
        {
            parkExpansion.BuyParkExpansion();

            // The save comes after the purchase so that the snapshot built from this manager
            // already includes the new ownership.
            SaveParkExpansionStates();

            Point parkExpansionSlotPosition = parkExpansionSlotPositions[parkExpansionID-1];

            // Toggling the slot's fences flips their visibility for the newly bought expansion.
            fenceManager.ToggleFences(parkExpansionSlotPosition);

            ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NewLand, 1f);

            // fire event
            string eventName = AnalyticsConstants.ParkExpansionEventName;
            // The analytics payload carries the expansion ID and the player's level at the moment
            // of purchase.
            Dictionary<string, object>  eventParams = new Dictionary<string, object>();
            eventParams.Add("parkExpansionId",parkExpansionID); 
            eventParams.Add("parkExpPlayerlevel",Account.Instance.PlayerLevel); 

            AnalyticsWrapper.SendEvent(eventName, eventParams);

            // Update mission progress
            EventSystem.Dispatch<MissionEnum>(MissionEnum.Mission, new MissionActionGoal( MissionActionEnum.Expand, MissionGoalEnum.Any, 1, string.Empty, CardTypeEnum.None, string.Empty, string.Empty, CardRarityEnum.None, FoodTypeEnum.None, UtilityTypeEnum.None, CoasterTypeEnum.None ));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the live array, not a copy. Callers see entries that Dispose later sets to null.
    /// </summary>
    public ParkExpansion[] GetParkExpansions()
    {
        return parkExpansions;
    }

    /// <summary>
    /// Builds a fresh snapshot from this manager on each call and writes it, so the saved state is
    /// whatever lock states hold right now.
    /// </summary>
    public void SaveParkExpansionStates()
    {
        // Save park manager on disk, live!
        ParkExpansionManagerSaveData parkExpansionManagerSaveData = ParkExpansionManagerSaveData.CreateSaveDataObject(this);

        parkExpansionManagerSaveData.Save();
    }

    /// <summary>
    /// Linear scan comparing each expansion's ParkExpansionID. Returns null when the array was
    /// never created or no ID matches.
    /// </summary>
    private ParkExpansion GetParkExpansionDataByID(int idNumber)
    {
        if (parkExpansions == null)
        {
            return null;
        }

        for (int i = 0; i < parkExpansions.Length; ++i)
        {
            if (parkExpansions[i].ParkExpansionID == idNumber)
            {
                return parkExpansions[i];
            }
        }

        return null;
    }

    private void RegisterToEvents()
    {
        // Registered once from the constructor; adding the same handler twice to a multicast event
        // would make each press buy twice.
        OnBuyExpansionButtonPressed += OnBuyExpansionButtonPressedHandler;

        EventSystem.Register(this, typeof(NatureEvents));
    }

    private void UnregisterToEvents()
    {
        OnBuyExpansionButtonPressed -= OnBuyExpansionButtonPressedHandler;

        EventSystem.Unregister(this, typeof(NatureEvents));
    }

    /// <summary>
    /// The park-changed and slot-purchased events, and the marker refresh, happen whether or not
    /// BuyParkExpansion succeeded. The park-changed parameter asks for a server save but not a
    /// world save.
    /// </summary>
    private void OnBuyExpansionButtonPressedHandler(int parkExpansionID)
    {
        BuyParkExpansion(parkExpansionID);

        ParkChangedEventParameter parkChangedEventParameterObject = new ParkChangedEventParameter();
        parkChangedEventParameterObject.parkEntiyChanged = null;
        parkChangedEventParameterObject.shouldCauseServerSave = true;
        parkChangedEventParameterObject.shouldSaveWorld = false;
        EventSystem.Dispatch(ParkEditorEvent.ParkChanged, parkChangedEventParameterObject);
        EventSystem.Dispatch(ParkEditorEvent.ExpansionSlotPurchased);

        // Update icon markers
        ParkExpansionIconMarkerManager.Instance.UpdateAllParkExpansionIconMarkerBubbles();
    }

    /// <summary>
    /// Each expansion is disposed and its slot nulled, then the fences, then the parent object, and
    /// last the event subscriptions.
    /// </summary>
    public void Dispose()
    {
        for (int i = 0; i < parkExpansions.Length; ++i)
        {
            if (parkExpansions[i] != null)
            {
                parkExpansions[i].Dispose();
                parkExpansions[i] = null;
            }
        }

        if(fenceManager !=null)
        {
            fenceManager.Dispose();
        }
        fenceManager = null;

        if(parkExpansionsParent != null)
            GameObject.Destroy(parkExpansionsParent);

        UnregisterToEvents();
    }

    /// <summary>
    /// Tinting writes level 0 with the given colour. RemoveParkExpansionsTint restores level 1 and
    /// white, and fences are tinted alongside.
    /// </summary>
    public void TintParkExpansions(Color tintColor)
    {
        SetParkExpansionsTintColorAndLevel(tintColor, 0f);
        TintParkFences(tintColor);
    }

    public void RemoveParkExpansionsTint()
    {
        SetParkExpansionsTintColorAndLevel(Color.white, 1f);
        RemoveParkFencesTint();
    }

    /// <summary>
    /// Sums CostToPurchase over unlocked expansions only. Two owned expansions costing 500 and 1000
    /// give 1500, and locked ones add nothing.
    /// </summary>
    public float GetParkExpansionsValue()
    {
        float parkValues = 0f;
        for (int i = 0; i < parkExpansions.Length; i++)
        {
            if (!parkExpansions[i].IsLocked())
            {
                parkValues += parkExpansions[i].CostToPurchase;
            }
        }

        return parkValues;
    }

    private void SetParkExpansionsTintColorAndLevel(Color colorToTint, float level)
    {
        if (parkExpansionsParent != null)
        {
            // GetComponentsInChildren without includeInactive skips renderers on inactive objects,
            // so those keep their previous tint.
            Renderer[] parkExpansionRenderers = parkExpansionsParent.GetComponentsInChildren<Renderer>();

            if (parkExpansionRenderers != null)
            {
                for (int i = 0; i < parkExpansionRenderers.Length; ++i)
                {
                    // Renderer.material gives each renderer its own material instance, so these
                    // writes do not touch the shared asset.
                    parkExpansionRenderers[i].material.SetFloat("_Toggle", level);
                    parkExpansionRenderers[i].material.SetColor("_Color", colorToTint);
                }
            }
        }
    }

    public void TintParkFences(Color colorToTint)
    {
        if (fenceManager != null)
        {
            fenceManager.TintFences(colorToTint);
        }
    }

    public void RemoveParkFencesTint()
    {
        if (fenceManager != null)
        {
            fenceManager.RemoveFencesTint();
        }
    }

    public void HandleEvent(System.IComparable gameEvent, object data)
    {
		// Only NatureEvents are acted on, and of those only DayNightTimeChanged; anything else is
		// ignored.
		if (gameEvent is NatureEvents)
		{
			NatureEvents natureEvent = (NatureEvents)gameEvent;

			switch(natureEvent)
			{
                case NatureEvents.DayNightTimeChanged:
                    // This class is not a MonoBehaviour, so it cannot start coroutines itself and
                    // hands the iterator to a shared runner.
                    Copper.Utils.CoroutineRunner.RunCoroutine(SetExpansionNightLightsState());
					break;
			}
		}
    }

    private System.Collections.IEnumerator SetExpansionNightLightsState()
    {
        // Read once when the coroutine starts. With no current park, the value is 0.
        float nightLightsToggle = ParkManager.currentPark != null &&  ParkManager.currentPark.IsNightTime() ? 1f : 0f;

        for (int i = 0; i < parkExpansions.Length; i++)
        {
            // Only locked expansions have their night lights updated; owned ones are skipped.
            if (!parkExpansions[i].IsLocked())
            {
                continue;
            }

            Renderer[] renderers = parkExpansions[i].gameObject.GetComponentsInChildren<Renderer>();
            if (renderers != null)
            {
                for (int j = 0; j < renderers.Length; j++)
                {

                    renderers[j].material.SetFloat("_NightLights", nightLightsToggle); 
                    // Yields after every renderer and again after every expansion, spreading the
                    // work over frames. Three locked expansions with four renderers each take 15
                    // frames. A new day/night change during that time starts a second coroutine
                    // alongside this one.
                    yield return null;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Unlocks locked expansions that an owned park entity already overlaps. Then it locks the
    /// world blocks of those still unowned and rebuilds the icon markers. The locked-expansion
    /// index is discarded at the end, so any later call finds it null and returns straight away.
    /// </summary>
    public void CheckParkExpansionsOwnership(List<ParkEntity> parkEntitiesOwned)
	{
		if (notOwnedParkExpansions != null)
        {
            int notOwnedParkExpansionsCount = notOwnedParkExpansions.Count;

            // An empty index means nothing is left to unlock. Nulling it makes every later call
            // stop at the outer null check.
            if (notOwnedParkExpansionsCount == 0)
            {
                notOwnedParkExpansions = null;
                return;
            }

            int parkEntitiesOwnedCount = parkEntitiesOwned.Count;
            bool hasExpansionBeenUnlocked = false;

            if(parkEntitiesOwnedCount > 0)
            {
                int threeTimes_ExpansionSize = 3 * PARK_EXPANSION_SIZE;
                int twoTimes_ExpansionSize = 2 * PARK_EXPANSION_SIZE;

                bool notSuccess = true;

                // The index advances only when notSuccess is false. After an unlock, the same
                // entity is tested again so it can free a second expansion it also covers; the
                // removed one cannot match twice. Each continue runs with notSuccess already
                // false, so it moves on to the next entity.
                for (int i = 0; i < parkEntitiesOwnedCount; i = notSuccess ? i : i + 1)
                {
                    ParkEntity parkEntity = parkEntitiesOwned[i];

                    Point parkEntityBottomLeft = parkEntity.PositionInGrid;
                    // The sizing is treated as width and height, and the inclusive top-right is
                    // bottom-left + size - 1. Position (20,5) with size (3,2) gives (22,6).
                    Point parkEntityTopRight = parkEntity.GetCurrentSizing();

                    Point parkEntityBottomLeftTopRight;

                    // A 1x1 entity gets its bottom-left as top-right, which is the same value the
                    // general formula would produce.
                    if(parkEntityTopRight.x == 1 && parkEntityTopRight.y == 1)
                    {
                        parkEntityBottomLeftTopRight = parkEntityBottomLeft;
                    }
                    else
                    {
                        parkEntityBottomLeftTopRight = parkEntityBottomLeft + parkEntityTopRight;
                        parkEntityBottomLeftTopRight.x = parkEntityBottomLeftTopRight.x - 1;
                        parkEntityBottomLeftTopRight.y = parkEntityBottomLeftTopRight.y - 1;
                    }

                    SortedList<int, ParkExpansion> currentParkExpansionSortedList = null;

                    notSuccess = false;

                    bool isParkEntityOnOwnedArea;
                    // With a size of 16, both corners must have x in [16, 48) and y below 32. An
                    // entity lying entirely in that starting area is not tested against any locked
                    // expansion.
                    if(parkEntityBottomLeft.x >= PARK_EXPANSION_SIZE && parkEntityBottomLeft.x < threeTimes_ExpansionSize &&
                       parkEntityBottomLeft.y < twoTimes_ExpansionSize &&
                       parkEntityBottomLeftTopRight.x >= PARK_EXPANSION_SIZE && parkEntityBottomLeftTopRight.x < threeTimes_ExpansionSize &&
                       parkEntityBottomLeftTopRight.y < twoTimes_ExpansionSize)
                    {
                        isParkEntityOnOwnedArea = true;
                    }
                    else
                    {
                        isParkEntityOnOwnedArea = false;
                    }
                
                    if (!isParkEntityOnOwnedArea)
                    {
                        int testNotOwnedParkExpansionFirstKeyIndex = -1;

                        // Columns are located first, then rows within the chosen column.
                        if(notOwnedParkExpansionsCount > 1)
                        {
                            // Park entity can only be on first ( comes from 0 ) and second ( comes ONLY if 32 < parkEntityBottomLeft.x ) SortedList KeyValuePair of the notOwnedParkExpansions
                            if(parkEntityBottomLeft.x < threeTimes_ExpansionSize && parkEntityBottomLeftTopRight.x < threeTimes_ExpansionSize)
                            {                                
                                // Walks adjacent column keys and takes the first one whose
                                // successor lies right of the entity. With columns {0, 48} and an
                                // entity spanning x 5 to 6, column 0 is chosen because 5 < 48 and
                                // both x values lie in [0, 16).
                                for (int j = 1; j < notOwnedParkExpansionsCount; j++)
                                {
                                    KeyValuePair<int, SortedList<int, ParkExpansion>> element = notOwnedParkExpansions.ElementAt(j - 1);
                                    KeyValuePair<int, SortedList<int, ParkExpansion>> elementPlusOne = notOwnedParkExpansions.ElementAt(j);

                                    if (parkEntityBottomLeft.x < elementPlusOne.Key)
                                    {
                                        int expKey = element.Key;
                                        int expKeyPlusExpSize = expKey + PARK_EXPANSION_SIZE;

                                        // Check park entity position to see if it lands on the current checked NOT OWNED park expansion zone
                                        if (parkEntityBottomLeft.x >= expKey && parkEntityBottomLeft.x < expKeyPlusExpSize &&
                                            parkEntityBottomLeftTopRight.x >= expKey && parkEntityBottomLeftTopRight.x < expKeyPlusExpSize)
                                        {
                                            testNotOwnedParkExpansionFirstKeyIndex = element.Key;
                                            currentParkExpansionSortedList = element.Value;

                                            break;
                                        }

                                        // Stops at the first candidate column even on a miss, so
                                        // an entity straddling a column edge selects nothing and
                                        // moves on.
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Once any x corner reaches 48, only the rightmost column is
                                // considered, and only the top-right x is tested against it.
                                KeyValuePair<int, SortedList<int, ParkExpansion>> lastElement = notOwnedParkExpansions.ElementAt(notOwnedParkExpansionsCount - 1);

                                int lastElementKey = lastElement.Key ;
                                int lastElementKeyPlusExpSize = lastElementKey + PARK_EXPANSION_SIZE;

                                if (parkEntityBottomLeftTopRight.x >= lastElementKey && parkEntityBottomLeftTopRight.x < lastElementKeyPlusExpSize)
                                {
                                    testNotOwnedParkExpansionFirstKeyIndex = lastElement.Key;
                                    currentParkExpansionSortedList = lastElement.Value;
                                }
                                else
                                {
                                    continue;
                                }                                
                            }
                        }
                        else
                        {
                            // With a single column, both x corners must lie inside its 16-cell
                            // span.
                            KeyValuePair<int, SortedList<int, ParkExpansion>> zeroElement = notOwnedParkExpansions.ElementAt(0);

                            int zeroElementKey = zeroElement.Key ;
                            int zeroElementKeyPlusExpSize = zeroElementKey + PARK_EXPANSION_SIZE;

                            // Check park entity position to see if it lands on the current checked NOT OWNED park expansion zone
                            if (parkEntityBottomLeft.x >= zeroElementKey && parkEntityBottomLeft.x < zeroElementKeyPlusExpSize &&
                                parkEntityBottomLeftTopRight.x >= zeroElementKey && parkEntityBottomLeftTopRight.x < zeroElementKeyPlusExpSize)
                            {
                                testNotOwnedParkExpansionFirstKeyIndex = zeroElement.Key;
                                currentParkExpansionSortedList = zeroElement.Value;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        if(currentParkExpansionSortedList != null)
                        {
                            int currentParkExpansionSortedListCount = currentParkExpansionSortedList.Count;

                            // Rows are searched the same way as columns. In column 0 with y keys
                            // {0, 16, 32, 48}, an entity spanning y 20 to 21 passes 16 and stops
                            // at key 32, then matches row 16 because 20 lies in [16, 32).
                            if(currentParkExpansionSortedListCount > 1) 
                            {
                                int k = 1;
                                for (; k < currentParkExpansionSortedListCount; k++)
                                {
                                    KeyValuePair<int, ParkExpansion> element = currentParkExpansionSortedList.ElementAt(k-1);
                                    KeyValuePair<int, ParkExpansion> elementPlusOne = currentParkExpansionSortedList.ElementAt(k);

                                    if(parkEntityBottomLeft.y < elementPlusOne.Key)
                                    {
                                        // Unlike the x test, overlap in y needs only one corner
                                        // inside the row, so an entity crossing a row boundary
                                        // still unlocks the lower row.
                                        int expKey = element.Key;
                                        int expKeyPlusExpSize = expKey + PARK_EXPANSION_SIZE;

                                        // Check park entity position to see if it lands on the current checked NOT OWNED park expansion zone
                                        if ((parkEntityBottomLeft.y >= expKey && parkEntityBottomLeft.y < expKeyPlusExpSize) || 
                                            (parkEntityBottomLeftTopRight.y >= expKey && parkEntityBottomLeftTopRight.y < expKeyPlusExpSize))
                                        {
                                            ParkExpansion parkExpansion = element.Value;
                                            parkExpansion.SetParkExpansionUnlocked();

                                            // Removing the expansion from its row list stops the
                                            // re-test of this entity from matching it again. The
                                            // column entry stays even when it empties, and an
                                            // empty list matches nothing.
                                            notOwnedParkExpansions[testNotOwnedParkExpansionFirstKeyIndex].Remove(element.Key);

                                            fenceManager.ToggleFences(parkExpansionSlotPositions[parkExpansion.ParkExpansionID-1]);

                                            ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

                                            hasExpansionBeenUnlocked = true;
                                            notSuccess = true;
                                        }

                                        break;
                                    }
                                }

                                // If down there, it means that the last element in list was tested, and notSuccess = false, so
                                // we continue testing the overall for-loop
                                if(k == currentParkExpansionSortedListCount)
                                {
                                    // Reached only when no row key lies above the entity's bottom
                                    // y, so the topmost row is the only remaining candidate.
                                    KeyValuePair<int, ParkExpansion> lastElement = currentParkExpansionSortedList.ElementAt(currentParkExpansionSortedListCount-1);

                                    int lastElementKey = lastElement.Key ;
                                    int lastElementKeyPlusExpSize = lastElementKey + PARK_EXPANSION_SIZE;

                                    if ((parkEntityBottomLeft.y >= lastElementKey && parkEntityBottomLeft.y < lastElementKeyPlusExpSize) || 
                                        (parkEntityBottomLeftTopRight.y >= lastElementKey && parkEntityBottomLeftTopRight.y < lastElementKeyPlusExpSize))
                                    {
                                        ParkExpansion parkExpansion = lastElement.Value;
                                        parkExpansion.SetParkExpansionUnlocked();

                                        notOwnedParkExpansions[testNotOwnedParkExpansionFirstKeyIndex].Remove(lastElement.Key);

                                        fenceManager.ToggleFences(parkExpansionSlotPositions[parkExpansion.ParkExpansionID-1]);

                                        ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

                                        hasExpansionBeenUnlocked = true;
                                        notSuccess = true;
                                    }                                    
                                }
                            }
                            else if(currentParkExpansionSortedListCount == 1)
                            {
                                // A lone row is matched with the same either-corner y test.
                                KeyValuePair<int, ParkExpansion> zeroElement = currentParkExpansionSortedList.ElementAt(0);

                                int zeroElementKey = zeroElement.Key ;
                                int zeroElementKeyPlusExpSize = zeroElementKey + PARK_EXPANSION_SIZE;

                                // Check park entity position to see if it lands on the current checked NOT OWNED park expansion zone
                                if ((parkEntityBottomLeft.y >= zeroElementKey && parkEntityBottomLeft.y < zeroElementKeyPlusExpSize) || 
                                    (parkEntityBottomLeftTopRight.y >= zeroElementKey && parkEntityBottomLeftTopRight.y < zeroElementKeyPlusExpSize))
                                {
                                    ParkExpansion parkExpansion = zeroElement.Value;
                                    parkExpansion.SetParkExpansionUnlocked();

                                    notOwnedParkExpansions[testNotOwnedParkExpansionFirstKeyIndex].Remove(zeroElement.Key);

                                    fenceManager.ToggleFences(parkExpansionSlotPositions[parkExpansion.ParkExpansionID-1]);

                                    ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

                                    hasExpansionBeenUnlocked = true;
                                    notSuccess = true;
                                }
                            }
                        }
                    }
                }
            }

            // The test was not successfull, so we have to remove worldblocks from all notOwnedParkExpansions !!
            // Because by default the worldblock StateEnum is at 'Empty' so when placing new objects, the park entity ends up on the notOwned parkExpansion WorldBlocks and buy them for free to the player
            // This code is for the players that have partially bought a multiple blocks park expansion (ex: 16x16 park expansion), and multiple parkExpansions left not owned, which are
            // side by side. Indeed, at the start of the game, every WorldBlocks are set to IsUnlocked = false and StateEnum.Empty == by default.
            // So here, we set all WorldBlocks on every parkExpansion(s) not owned to IsUnlocked = false and StateEnum.Locked by calling SetParkExpansionWorldBlocksLocked of the ParkExpansion class
            int notOwnedParkExpansionsCountT2 = notOwnedParkExpansions.Count;
            if (notOwnedParkExpansionsCountT2 > 0)
            {
                // Runs whenever locked expansions remain after the scan, whether or not anything
                // was unlocked in this pass.
                for (int i = 0; i < notOwnedParkExpansionsCountT2; i++)
                {
                    SortedList<int, ParkExpansion> element = notOwnedParkExpansions.ElementAt(i).Value;

                    int elementCount = element.Count;
                    for (int j = 0; j < elementCount; j++)
                    {
                        ParkExpansion parkExpansion = element.ElementAt(j).Value;
                        parkExpansion.SetParkExpansionWorldBlocksLocked();
                    }
                }

                // A bit tricky! Since we disabled ALL the parkExpansion(s) not owned that we need to re-add them in the right order so
                // the data stored inside the ParkExpansionIconMarkerManager is not corrupted. Because if unchanged, you would end up with
                // a scrambled ParkExpansionIconMarkerManager internal data structure
                for (int i = 0; i < parkExpansions.Length; i++)
                {
                    // Markers are re-added in ID order for every expansion, owned ones included.
                    ParkExpansionIconMarkerManager.Instance.AddParkExpansionIconMarker(parkExpansions[i]);
                }
            }

        if (hasExpansionBeenUnlocked)
            {
                // The save is forced only when this pass unlocked at least one expansion, and it
                // is built after all unlocks so it holds every one of them.
                ParkExpansionManagerSaveData parkExpansionManagerSaveData = ParkExpansionManagerSaveData.CreateSaveDataObject(this);
                parkExpansionManagerSaveData.ForceSave();
            }
        }

        // Discarded unconditionally, so the whole ownership pass happens at most once per manager.
        notOwnedParkExpansions = null;
	}
}
