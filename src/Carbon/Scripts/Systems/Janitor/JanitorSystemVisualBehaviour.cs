/*
 * Drives the timed garbage loop for an injected JanitorSystem. Awake loads the garbage pool
 * prefab, gives it to GarbageTile through a static setter, parents it under this object and leaves
 * the component disabled. The system injects itself and then enables the component. From then on,
 * Update counts down spawn, despawn and save timers and calls the system's SpawnGarbage or
 * DespawnGarbage when each runs out. The system sends rates in minutes through
 * UpdateJanitorModifiers and reads the stored seconds back for offline catch-up. Enabling or
 * disabling shows or hides all pooled meshes at once.
 */
using UnityEngine;

/**
 * This is the class that handles the visual garbage spawning.
 * This class spawns and despawns garbage. Modifications to the spawning and despawning rate should come from the JanitorSystem.
 */
public class JanitorSystemVisualBehaviour : MonoBehaviour {

	// Constants.
    private const float SAVE_FREQUENCY_IN_SECONDS = 60 * 3;

    private readonly string GARBAGE_POOL_PREFAB_PATH = "Environment/GarbagePool";

    // Variables.
	private GameObject garbageObjectsParent;
	/// <summary>
	/// Intervals are in seconds. Infinity means never: the timers start and stay at infinity until
	/// the system supplies a nonzero rate.
	/// </summary>
	private float garbageSpawnRate = float.PositiveInfinity;
	private float garbageDespawnRate = float.PositiveInfinity;
    /// <summary>
    /// Set by the save timer and used on the next spawn tick. A save therefore waits up to one
    /// spawn interval after its 180 s timer runs out, and never happens while the spawn interval is
    /// infinite.
    /// </summary>
    private bool saveWorldInfoNextSpawnCycle = false;
    private float currentSaveTimer;
    private float currentSpawnTimer;
    private float currentDespawnTimer;

    // Member Variables.
    private JanitorSystem janitorSystem;

    // Setup  -------------------------------------

    private void Awake() {
        // Starts disabled so Update cannot run before InjectJanitorSystem; the system enables it
        // after injecting.
        enabled = false;

        currentSaveTimer = SAVE_FREQUENCY_IN_SECONDS;
        currentSpawnTimer = garbageSpawnRate;
        currentDespawnTimer = garbageDespawnRate;

        // Create Garbage Pool.
        GarbagePool tempGarbagePool = Instantiate((GameObject)Resources.Load(GARBAGE_POOL_PREFAB_PATH)).GetComponent<GarbagePool>();
        // The pool is shared through a static field, so every GarbageTile draws from the most
        // recently created behaviour's pool.
        GarbageTile.SetGarbagePool(tempGarbagePool);
        garbageObjectsParent = tempGarbagePool.gameObject;
        // Parenting means that destroying this GameObject, as JanitorSystem.Dispose does, also
        // removes the pool and all its meshes.
        garbageObjectsParent.transform.SetParent(gameObject.transform);
    }

    public void OnEnable() {
        // Any enable before injection is switched straight back off.
        if (janitorSystem == null) {
			enabled = false;
			return;
		}
        ShowGarbageVisuals();
    }

    public void OnDisable() {
        if(janitorSystem != null){
            HideGarbageVisuals();
        }
    }

    /// <summary>
    /// Each timer fires at most once per frame and resets to the full interval, dropping any
    /// overshoot: with a 30 s interval and a frame that reaches -0.2, the next spawn comes 30 s
    /// later, not 29.8 s.
    /// </summary>
    private void Update() {
        currentSaveTimer -= Time.deltaTime;
        currentSpawnTimer -= Time.deltaTime;
        currentDespawnTimer -= Time.deltaTime;

        if (currentSpawnTimer < 0) {
            SpawnGarbage();
            currentSpawnTimer = garbageSpawnRate;
        }

        if (currentDespawnTimer < 0) {
            DeSpawnGarbage();
            currentDespawnTimer = garbageDespawnRate;
        }

        if (currentSaveTimer < 0) {
            saveWorldInfoNextSpawnCycle = true;
            currentSaveTimer = SAVE_FREQUENCY_IN_SECONDS;
        }
    }

    // Getters  -------------------------------------

    public float GetCurrentGarbageSpawnRate() {
        return garbageSpawnRate;
    }

    public float GetCurrentGarbageDespawnRate() {
        return garbageDespawnRate;
    }

    // Modifiers  -------------------------------------

    /**
     * Used by the main systems to modify the spawn rate to reflect the coverage factor.
     */
    public void UpdateJanitorModifiers(float newSpawnRateInMinutes, float newDespawnRateInMinutes) {
        UpdateGarbageSpawnRate(newSpawnRateInMinutes);
        UpdateGarbageDespawnRate(newDespawnRateInMinutes);
    }

    private void UpdateGarbageSpawnRate(float newRateInMinutes) {
        // A modifier of 0 will prevent garbage form ever spawn.
        float newSpawnRate = float.PositiveInfinity;
        // Minutes become seconds, so 2 becomes 120; zero maps to infinity so that timer never
        // fires.
        if (newRateInMinutes != 0) {
            newSpawnRate = newRateInMinutes * 60;
        }
        // An unchanged rate leaves the running countdown alone. Only a real change restarts it at
        // the full new interval.
        if (newSpawnRate == garbageSpawnRate) {
            return;
        }
        garbageSpawnRate = newSpawnRate;
        currentSpawnTimer = newSpawnRate;
        return;
    }

    private void UpdateGarbageDespawnRate(float newRateInMinutes) {
        // A modifier of 0 will prevent garbage form ever being cleaned.
        float newDespawnRate = float.PositiveInfinity;
        if (newRateInMinutes != 0) {
            newDespawnRate = newRateInMinutes * 60;
        }
        if (newDespawnRate == garbageDespawnRate) {
            return;
        }
        garbageDespawnRate = newDespawnRate;
        currentDespawnTimer = newDespawnRate;
        return;
    }

    // Injections  -------------------------------------

    /**
     * Should always be called.
     */
    public void InjectJanitorSystem(JanitorSystem janitorSystem) {
		this.janitorSystem = janitorSystem;
	}

    // Spawning  -------------------------------------

    private void SpawnGarbage() {
        if (janitorSystem == null) {
			return;
		}
		janitorSystem.SpawnGarbage();
        // Saving follows the spawn, so the saved world includes it; SaveWorldData itself may
        // decline when saving is not allowed.
        if (saveWorldInfoNextSpawnCycle) {
            janitorSystem.SaveWorldData();
            saveWorldInfoNextSpawnCycle = false;
        }
    }
    
    private void DeSpawnGarbage() {
		if (janitorSystem == null) {
			return;
		}
		janitorSystem.DespawnGarbage();
	}

    // Visual  -------------------------------------

    private void HideGarbageVisuals() {
        // Deactivating the pool's root hides every pooled mesh while leaving each mesh's own
        // activeSelf alone, which the pool uses to tell free ones from used ones.
        garbageObjectsParent.SetActive(false);
    }

    private void ShowGarbageVisuals() {
        garbageObjectsParent.SetActive(true);
    }

    // Cleanup  -------------------------------------

    public void OnDestroy() {
        if (garbageObjectsParent != null) {
            Destroy(garbageObjectsParent);
            garbageObjectsParent = null;
        }
    }
}
