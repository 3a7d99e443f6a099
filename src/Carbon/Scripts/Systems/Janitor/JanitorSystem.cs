using UnityEngine;
using System;
using System.Collections.Generic;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Social;

/// <summary>
/// Sorts path tiles into three lists: clean, janitored and dirty, and not janitored and below max.
/// Coverage is janitored tiles over all path tiles, and it selects the modifier row that sets the
/// spawn and despawn rates and the hygiene penalty.
/// </summary>
public class JanitorSystem : IEventObserver {

    // Constants.
    public static readonly int DEFAULT_INT_INTIALIZATION_VALUE = -1;
    /// <summary>
    /// Never assigned, so it holds the int default 0.
    /// </summary>
    public static readonly int DEFAULT_INT_HYGIENE_PENALTY_VALUE;

    public static readonly int MAX_GARBAGE_LEVEL = 3;

    /// <summary>
    /// Name of the GameObject created to host the visual behaviour.
    /// </summary>
    private readonly string JANITOR_SYSTEM_GAME_OBJECT_NAME = "JanitorSystemVisualBehaviour";

    // System Variables.
    private int janitorBoothCardUnlockLevel;

    // Member Variables.
    private World worldObject;
    private JanitorSystemVisualBehaviour janitorSystemVisualBehaviour;
    /// <summary>
    /// Rebuilt from the world when a flagged update asks for a rebuild. Between rebuilds, spawning,
    /// cleaning and path changes edit them one tile at a time.
    /// </summary>
    private List<WorldBlock> listOfCleanPathTiles;
    private List<WorldBlock> listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage;
    private List<WorldBlock> listOfPathTilesJanitoredAndDirty;
    private float janitorPercentageCoverage;
    private float janitorPercentageVisualCleanliness;
    private float peepHygienePenalty;
    private bool systemInitialized;
    private bool systemEnabled;
    /// <summary>
    /// Starts true so the first info update does a full pass.
    /// </summary>
    private bool coverageInfoIsDirty;
    private bool isAllowedToSaveWorld;

    // Event Observer Variables.
    private Type[] eventsToListen = new Type[] { typeof(GameStateEvent), typeof(UIEvent) };

    // Setup  -------------------------------------

    public JanitorSystem() {
        systemInitialized = false;
        systemEnabled = false;
        coverageInfoIsDirty = true;
        isAllowedToSaveWorld = false;
        peepHygienePenalty = DEFAULT_INT_HYGIENE_PENALTY_VALUE;
        // Stays -1 until Initiliaze reads the booth cards. With no cards it stays -1 and any
        // player level enables the system.
        janitorBoothCardUnlockLevel = DEFAULT_INT_INTIALIZATION_VALUE;
        janitorPercentageCoverage = DEFAULT_INT_INTIALIZATION_VALUE;
        janitorPercentageVisualCleanliness = DEFAULT_INT_INTIALIZATION_VALUE;
    }

    /// <summary>
    /// Returns at once when already enabled. While locked it can run again, for example after a
    /// level-up.
    /// </summary>
    public void Initiliaze() {
        if (systemEnabled) {
            return;
        }
        systemInitialized = true;

        worldObject = ParkManager.currentParkManager.GetWorld();

        List<JanitorBoothData> cardList = CardDatabase.JanitorBoothDatabase;
        for (int i = 0, cardList_Count = cardList.Count; i < cardList_Count; i++) {
            // The unlock level is the highest levelUnlock among all janitor booth cards.
            if (cardList[i].levelUnlock > janitorBoothCardUnlockLevel) {
                janitorBoothCardUnlockLevel = cardList[i].levelUnlock;
            }
        }

        EventSystem.Register(this, eventsToListen);

        // The lists and the behaviour exist only once enabled. Every method that touches them
        // checks systemEnabled first.
        if (Account.Instance.PlayerLevel >= janitorBoothCardUnlockLevel) {
            systemEnabled = true;
            listOfCleanPathTiles = new List<WorldBlock>();
            listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage = new List<WorldBlock>();
            listOfPathTilesJanitoredAndDirty = new List<WorldBlock>();

            InitializeJanitorSystemBehaviour();
            // Must follow list and behaviour creation, because it rebuilds the lists and reads
            // rates from the behaviour.
            SpawnInitialGarbage();
        } else {
            systemEnabled = false;
        }
    }

    private void InitializeJanitorSystemBehaviour() {
        // AddComponent runs Awake at once, which disables the component and creates the pool.
        // Injecting before enabling lets OnEnable find the system instead of switching itself off.
        janitorSystemVisualBehaviour = new GameObject(JANITOR_SYSTEM_GAME_OBJECT_NAME).AddComponent<JanitorSystemVisualBehaviour>();
        janitorSystemVisualBehaviour.InjectJanitorSystem(this);
        janitorSystemVisualBehaviour.enabled = true;
    }

	/// <summary>
	/// Destroying the behaviour's GameObject also destroys the garbage pool, which is its child.
	/// </summary>
	public void Dispose(){		
        systemEnabled = false;
		worldObject = null;
        listOfCleanPathTiles = null;
        listOfPathTilesJanitoredAndDirty = null;
        listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage = null;
        EventSystem.Unregister(this, eventsToListen);

        if (janitorSystemVisualBehaviour != null) {
            janitorSystemVisualBehaviour.enabled = false;
            UnityEngine.Object.Destroy(janitorSystemVisualBehaviour.gameObject);
        }
	}

    public void HandleEvent(IComparable gameEvent, object data) {
        if(gameEvent is GameStateEvent) {
            switch ((GameStateEvent)gameEvent) {
                case GameStateEvent.NormalGameState:
				case GameStateEvent.CleanUIGameState:
				case GameStateEvent.QuitCoasterBuildingState:
				case GameStateEvent.QuitHeatmapsState:
                    // Enabling shows the garbage and runs the timers. Disabling hides the garbage
                    // and stops the timers during coaster building and heatmaps.
                    if (janitorSystemVisualBehaviour != null) {
                        janitorSystemVisualBehaviour.enabled = true;
                    }
                    break;
                case GameStateEvent.CoasterBuildingState:
				case GameStateEvent.HeatmapsState:
                    if (janitorSystemVisualBehaviour != null) {
                        janitorSystemVisualBehaviour.enabled = false;
                    }
                    break;
                case GameStateEvent.ParkEntered:
                    // Saving is allowed only between ParkEntered and ParkExited.
                    isAllowedToSaveWorld = true;
                    break;
                case GameStateEvent.ParkExited:
                    isAllowedToSaveWorld = false;
                    break;
                default:
                    break;
            }
		} else if (gameEvent is UIEvent) {
			UIEvent uiEvent = (UIEvent)gameEvent;
			switch (uiEvent) {
				case UIEvent.AddLevelEvent:
					// A level-up may unlock the system. Initiliaze returns early if it is already
					// enabled.
					if (Account.Instance.PlayerLevel >= janitorBoothCardUnlockLevel) {
						Initiliaze();
					}
					break;
			}
		}
    }

    public void HandleChangeInPaths(List<WorldBlock> addedPaths, List<WorldBlock> removedPaths) {
        // Null and empty are treated alike. If both lists are empty, nothing changes and no update
        // is flagged.
        if (!systemEnabled || !systemInitialized || ((removedPaths == null || removedPaths.Count == 0) && (addedPaths == null || addedPaths.Count == 0))) {
            return;
        }

        for (int i = 0, i_Count = removedPaths == null ? 0 : removedPaths.Count; i < i_Count; i++) {
            WorldBlock worldBlock = removedPaths[i];
            // Removed tiles are cleaned first so no garbage mesh is left on a removed path.
            worldBlock.CompletelyCleanUpGarbage();

            listOfCleanPathTiles.Remove(worldBlock);
            listOfPathTilesJanitoredAndDirty.Remove(worldBlock);
            listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Remove(worldBlock);
        }

        for (int i = 0, i_Count = addedPaths == null ? 0 : addedPaths.Count; i < i_Count; i++) {
            if(!addedPaths[i].IsJanitored() && addedPaths[i].GetGarbageLevel() < MAX_GARBAGE_LEVEL) {
                listOfCleanPathTiles.Add(addedPaths[i]);
                listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Add(addedPaths[i]);
            }
        }
        coverageInfoIsDirty = true;
        // Recomputes coverage and rates without a rebuild, since the lists were edited above.
        UpdateAllJanitorSystemInfos(false);
    }

    /// <summary>
    /// Only flags the change. The recalculation waits for the next spawn, despawn or penalty query.
    /// </summary>
    public void HandleChangeInJanitoredTiles() {
        coverageInfoIsDirty = true;
    }

    /**
     * Given how long the game has been offline use the current spawn and despawn rates to get how much garbage would have
     * spawned and clean it up.
     */
    public void SpawnInitialGarbage() {
        // If any changes that may have occoured will be flaged by the following function.
        if (coverageInfoIsDirty) {
            // Full rebuild plus a visual refresh of every path tile, so tiles that were loaded
            // with garbage get their meshes.
            UpdateAllJanitorSystemInfos(true, true);
        }
        // Get the time delta.
        DateTime? lastPlayedTime = SocialPlatformsManager.Instance.GetLastPlayedDateTime();
        // Without a last-played time, no offline garbage is simulated.
        if (!lastPlayedTime.HasValue) {
            return;
        }
        // Get the difference in time. Get time in seconds.
        float timeDelta = (float)TimeManager.Instance.GetDeltaTime(ref lastPlayedTime);
        
        /*
         * Garbage Spawning.
         */
        // Check if there are any entrees in the list of ont janitored paths and not at max level garbage.
        if (janitorPercentageCoverage <= 1f && listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage != null &&
            listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Count > 0) {
            // Determine the amount of garbage spawns. Which is the number of occasions of garbage spawning belched by the
            // seconds elapsed, divided by the how many seconds happen each occasion.
            float spawnRate = janitorSystemVisualBehaviour.GetCurrentGarbageSpawnRate();
            // An infinite rate (modifier 0) gives 0 spawns. A non-positive rate skips spawning.
            if(spawnRate > 0) {

                // For example, timeDelta 10 with spawnRate 120 gives floor(600 / 120) = 5 spawns.
                int numberOfGarbageSpawns = Mathf.FloorToInt(timeDelta * 60 / spawnRate);
                // Spawn garbage.
                int tempGarbageSpawningIndex = numberOfGarbageSpawns;
                // Obtain the count right before.
                int listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage_Count = listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Count;
                // Each pass picks uniformly among the first Count entries. Count is reduced on
                // every removal so the index stays in range. A pick that lands on the entrance
                // still uses up a pass.
                for (; tempGarbageSpawningIndex > 0; tempGarbageSpawningIndex--) {
                    // Obtain a random not janitored and dirty tile, excluding the entrance.
                    WorldBlock randomGarbageTile = listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage[UnityEngine.Random.Range(0,
                        listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage_Count)];
                    if (randomGarbageTile.IsParkEntranceTile()) {
                        continue;
                    }
                    // Add garbage.
                    randomGarbageTile.AddGarbage();
                    // A tile that gained garbage is no longer clean.
                    listOfCleanPathTiles.Remove(randomGarbageTile);

                    // If the garbage tile is now at its max limit of garbage remove it from the list, if reached end of
                    // the list stop spawning.
                    if (randomGarbageTile.GetGarbageLevel() >= MAX_GARBAGE_LEVEL) {
                        // Maxed tiles leave the candidate list, and spawning stops once none are
                        // left.
                        listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Remove(randomGarbageTile);
                        listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage_Count -= 1;
                        if (listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Count <= 0) {
                            break;
                        }
                    }
                }
            }
        }

        /*
         * Garbage Cleaning.
         */
        // Check if there are any entrees in the list of janitored and dirty.
        if (listOfPathTilesJanitoredAndDirty != null && listOfPathTilesJanitoredAndDirty.Count > 0) {
            // Determine the amount of garbage cleanings. Which is the number of occasions of garbage cleaning belched by the
            // seconds elapsed, divided by the how many seconds happen each occasion.
            float despawnRate = janitorSystemVisualBehaviour.GetCurrentGarbageDespawnRate();
            if (despawnRate > 0) {
                // Same formula as spawning, using the despawn rate.
                int numberOfGarbageSpawns = Mathf.FloorToInt(timeDelta * 60 / despawnRate);
                // Clean garbage.
                int tempGarbageDespwaningIndex = numberOfGarbageSpawns;
                // Obtain the count right before.
                int listOfPathTilesJanitoredAndDirty_Count = listOfPathTilesJanitoredAndDirty.Count;
                // Each pass removes one level from a random janitored dirty tile. Only tiles that
                // reach 0 leave this list and join the clean list.
                while (tempGarbageDespwaningIndex > 0) {
                    // Obtain a random janitored and dirty tile.
                    WorldBlock randomGarbageTile = listOfPathTilesJanitoredAndDirty[UnityEngine.Random.Range(0,
                        listOfPathTilesJanitoredAndDirty_Count)];
                    randomGarbageTile.CleanUpGarbage();
                    if (randomGarbageTile.IsClean()) {
                        listOfCleanPathTiles.Add(randomGarbageTile);
                        listOfPathTilesJanitoredAndDirty.Remove(randomGarbageTile);
                        listOfPathTilesJanitoredAndDirty_Count -= 1;
                        if (listOfPathTilesJanitoredAndDirty.Count <= 0) {
                            break;
                        }
                    }
                    tempGarbageDespwaningIndex--;
                }
            }
        }

        UpdateAllJanitorSystemInfos(false);        
    }

    // Spawning and Despawning  -------------------------------------

    /**
     * Called by the behaviour to spawn garbage in the park. Before spawning it will check if any updates are needed. If it 
     * has found any updates it will update the janitor system again. A bit inefficient but drastic changes will always cause
     * this function to check for what may have occoured. Will not spawn any garbage if the system is not enabled or initialized.
     */
    public void SpawnGarbage() {
        if (!systemEnabled || !systemInitialized) {
            return;
        }
        if (coverageInfoIsDirty) {
            UpdateAllJanitorSystemInfos(true);
        }
        List<WorldBlock> pathTileList = ParkManager.currentParkManager.GetWorld().GetPathFindingBlocksAsList();
        if (pathTileList == null || pathTileList.Count <= 0) {
            return;
        }

        WorldBlock tile = null;
        // Obtain a random path tile up to the point where its not the entrance tile.
        int tempRandomTries = 0;
        // Up to 5 random picks to avoid the entrance. If all 5 land on it, this tick spawns
        // nothing.
        do {
            tile = pathTileList[UnityEngine.Random.Range(0, pathTileList.Count)];
            tempRandomTries += 1;
        } while (tile.IsParkEntranceTile() && tempRandomTries < 5);
        if(tile.IsParkEntranceTile()) {
            return;
        }

        // Add garbage to the tile.
        tile.AddGarbage();

        // Remove it from the list of clean tiles, add it to list of dirty tiles if dirt.
        listOfCleanPathTiles.Remove(tile);
        // The Contains check keeps duplicates out, since the tile may already have been dirty.
        if (tile.IsJanitored() && !tile.IsClean() && !listOfPathTilesJanitoredAndDirty.Contains(tile)) {
            listOfPathTilesJanitoredAndDirty.Add(tile);
        }

        // Update the visual cleanliness.
        UpdateJanitorPercentageVisualCleanliness();
    }

    /**
     * Called by the behaviour to clean up garbage in the park. Before cleaning it will check if any updates are needed. If it 
     * has found any updates it will update the janitor system again. A bit inefficient but drastic changes will always cause
     * this function to check for what may have occoured.  Will not clean any garbage if the system is not enabled or initialized.
     */
    public void DespawnGarbage() {
        if (!systemEnabled || !systemInitialized) {
            return;
        }
        if (coverageInfoIsDirty) {
            UpdateAllJanitorSystemInfos(true);
        }
        if (listOfPathTilesJanitoredAndDirty == null || listOfPathTilesJanitoredAndDirty.Count <= 0) {
            return;
        }

        // Obtain a random path tile.
        WorldBlock tile = listOfPathTilesJanitoredAndDirty[UnityEngine.Random.Range(0, listOfPathTilesJanitoredAndDirty.Count)];

        // Clean up all garbage on the tile.
        tile.CompletelyCleanUpGarbage();

        // Set the tile as clean and appropriately move it to the correct list.
        listOfCleanPathTiles.Add(tile);
        // Live cleaning clears the whole tile at once, while the offline catch-up removes one
        // level per event.
        listOfPathTilesJanitoredAndDirty.Remove(tile);

        // Update the visual cleanliness.
        UpdateJanitorPercentageVisualCleanliness();
    }

    // Getters  -------------------------------------

    public float GetHygienePenaltyFromJanitorCoverage() {
        // The penalty is recomputed only after a change has been flagged.
        if (coverageInfoIsDirty) {
            UpdateAllJanitorSystemInfos();
        }
        return peepHygienePenalty;
    }

    public float GetJanitorPercentageVisualCleanliness() {
        return janitorPercentageVisualCleanliness;
    }

    // Static Functions  -------------------------------------

    public static bool IsValidGarbageLevel(int garbageLevel) {
        return (garbageLevel >= 0 && garbageLevel <= MAX_GARBAGE_LEVEL);
    }

    /**
     * Rebuild list of garbage path tiles will loop over all available tiles in the map and build their lists again. 
     * Force update visuals does the same as rebuild list of garbage path tiles, but updates the visuals of all the pool.
     * This function will update the information used by the janitor system when changes have occoured. This function should
     * always be checked before spawning or cleaning garbage, as the rates depend on the coverage percentage.
     */
    private void UpdateAllJanitorSystemInfos(bool rebuildListsOfPathTiles = true, bool forceUpdateGarbageVisualsOfAllPathTiles = false) {
        // Does nothing unless a change was flagged, and it clears the flag at the end. A call
        // without rebuild therefore uses up the flag without rebuilding the lists.
        if (!systemEnabled || !systemInitialized || !coverageInfoIsDirty) {
            return;
        }

        // Store the world as a dictionary.
        var pathTileDictionary = worldObject.GetPathFindingBlocks();
        // Count the number of tiles that have been janitored.
        float totalNumberOfValidTiles = 0;
        if (rebuildListsOfPathTiles) {
            listOfPathTilesJanitoredAndDirty.Clear();            
            listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Clear();
            listOfCleanPathTiles.Clear();
            foreach (var pathTileKey in pathTileDictionary.Keys) {
                WorldBlock worldBlockData = pathTileDictionary[pathTileKey];
                // A janitored tile is listed only if dirty. An unjanitored tile is a spawn
                // candidate only while below max. Clean-list membership does not depend on
                // janitoring.
                if (worldBlockData.IsJanitored()) {
                    totalNumberOfValidTiles += 1;
                    if (!worldBlockData.IsClean()) {
                        listOfPathTilesJanitoredAndDirty.Add(worldBlockData);
                    }
                } else {
                    if (worldBlockData.GetGarbageLevel() < MAX_GARBAGE_LEVEL){
                        listOfPathTilesNotJanitoredAndNotAtMaxLevelGarbage.Add(worldBlockData);
                    }
                }
                if (worldBlockData.IsClean()) {
                    listOfCleanPathTiles.Add(worldBlockData);
                }
                if (forceUpdateGarbageVisualsOfAllPathTiles) {
                    worldBlockData.ForceUpdateGarbageVisual();
                }
            }
        } else {
            foreach (var pathTileKey in pathTileDictionary.Keys) {
                if (pathTileDictionary[pathTileKey].IsJanitored()) {
                    totalNumberOfValidTiles += 1;
                }
            }
        }

        // From the total amount of tiles in the world obtain the percentage coverage.
        janitorPercentageCoverage = totalNumberOfValidTiles / pathTileDictionary.Keys.Count;

        // Get the visual cleanliness of the park.
        UpdateJanitorPercentageVisualCleanliness();

        // Get the rates based on the percentage.
        List<JanitorModifierData> tempListOfJanitorModifierDatas = SimulationParameters.GetJanitorModifierDatas();
        // Uses the last row whose coverageFactor is at or above coverage. With factors 1.0, 0.5
        // and 0.25 and coverage 0.4, this picks index 1. If no row qualifies, row 0 is used. At
        // least one row is required.
        int currentModifierIndex = 0;

        for (int i = 0, i_Count = tempListOfJanitorModifierDatas.Count; i < i_Count; i++) {
            if (janitorPercentageCoverage <= tempListOfJanitorModifierDatas[i].coverageFactor) {
                currentModifierIndex = i;
            }
        }
        // The behaviour restarts a timer only when that rate actually changes.
        janitorSystemVisualBehaviour.UpdateJanitorModifiers(
            tempListOfJanitorModifierDatas[currentModifierIndex].spawnRate,
            tempListOfJanitorModifierDatas[currentModifierIndex].despawnRate
        );

        // Update the hygeine coverage penalty.
        peepHygienePenalty = tempListOfJanitorModifierDatas[currentModifierIndex].janitorHygieneValue;

        // Cleared last, after rates and penalty are set.
        coverageInfoIsDirty = false;
    }

    private void UpdateJanitorPercentageVisualCleanliness() {
        // For example, 30 clean tiles out of 40 path tiles gives 0.75.
        janitorPercentageVisualCleanliness = (float)listOfCleanPathTiles.Count / (float)worldObject.GetPathFindingBlocks().Keys.Count;
    }

    // Save World
    public void SaveWorldData() {
        // Saves only while inside a park, as set by the ParkEntered and ParkExited events.
        if (isAllowedToSaveWorld) {
            Debug.Log("JanitorSystem: SAVING");
            ParkManager.currentParkManager.GetWorld().SaveWorld();
        } else {
            Debug.Log("JanitorSystem: Not allowed to save.");
        }
    }
}
