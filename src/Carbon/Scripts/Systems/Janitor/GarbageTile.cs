using UnityEngine;

/// <summary>
/// Holds one tile's garbage level, 0 (clean) up to JanitorSystem.MAX_GARBAGE_LEVEL, and the single
/// pooled mesh showing it. The static pool is shared by all tiles and must be set through
/// SetGarbagePool before any tile shows a level above 0.
/// </summary>
public class GarbageTile : MonoBehaviour {

	// Static Variables.
	private static GarbagePool garbagePool;
	
	// Member Variables.
	private MeshRenderer currentActiveMeshRenderer;
	/// <summary>
	/// Starts at 0 in Awake, so a new tile is clean.
	/// </summary>
	private int currentGarbageLevel;

	// Setup -------------------------------------
	
	protected void Awake() {
		currentGarbageLevel = 0;
	}

	public void SetGarbageLevel(int garbageLevel, bool updateVisual = true) {
        // Setting the same level is a no-op, so the mesh is not swapped or re-rotated.
        if (currentGarbageLevel == garbageLevel) {
            return;
        }

        currentGarbageLevel = garbageLevel;

        // With updateVisual false only the number changes. The old mesh stays until
        // ForceUpdateGarbageVisual is called.
        if (updateVisual) {
            ApplyGarbageVisual(currentGarbageLevel);
        }
	}

    // Modifiers  -------------------------------------

    /**
     * Moves the tile to the next garbage level. If the tile is flagged as clean it will immediately move it to garbage level
     *  1.
     */
	public bool AddGarbage() {
        // A full tile returns false and keeps its current mesh.
        if (IsFullOfGarbage()) {
			return false;
		}
		currentGarbageLevel += 1;
        ApplyGarbageVisual(currentGarbageLevel);
		return true;
	}

    /**
     * Moves tile down to the next level of garbage. If the tile is flagged as clean aka garbage level 0 it will do nothiong.
     * The returned boolean denotes if the tile is clean. It will return true if the tile has been cleaned or false
     *  if the tile is already clean.
     */
	public bool CleanUpGarbage() {
		if (IsClean()) {
			return false;
		}
		currentGarbageLevel -= 1;
        ApplyGarbageVisual(currentGarbageLevel);
        return true;
	}

    /**
     * All garbage visuals generate from the garbage pool and are never destroyed. This function handles the logic of 
     * setting the visuals and adjusting the visuals according to the garbage level.
     */
	private void ApplyGarbageVisual(int garbageLevel) {
        // Exit if the Garbage Tile is being changed to an invalid garbage level.
        if (!JanitorSystem.IsValidGarbageLevel(garbageLevel)) return;

        // Remove the current garbage visual, if present.
		if (currentActiveMeshRenderer != null) {
			// Deactivating hands the mesh back to the pool, and another tile may take it straight
			// away.
			currentActiveMeshRenderer.gameObject.SetActive(false);
			currentActiveMeshRenderer = null;
		}

        // If the garbage level is greater than zero.
		if (garbageLevel > 0) {
            // Get a mesh of the proper visual.
			currentActiveMeshRenderer = garbagePool.GetGarbageMeshForLevel(garbageLevel);
            // Set the position.
			currentActiveMeshRenderer.gameObject.transform.position = this.gameObject.transform.position;
            // Rotate the mesh a random amount.
			currentActiveMeshRenderer.gameObject.transform.Rotate(Vector3.up, Random.Range(0, 360), Space.World);
            // Make sure its displaying.
			currentActiveMeshRenderer.gameObject.SetActive(true);
		}
	}

    /**
    * Use this function only when its imporatant to set the visual meshes. This should be used very sparingly.
    */
    public void ForceUpdateGarbageVisual() {
        ApplyGarbageVisual(currentGarbageLevel);
    }

    // Getters  -------------------------------------

	public bool IsClean() {
		// Any non-positive level counts as clean.
		return (currentGarbageLevel <= 0);
	}

	public bool IsFullOfGarbage() {
		return (currentGarbageLevel >= JanitorSystem.MAX_GARBAGE_LEVEL);
	}

	public int GetGarbageLevel() {
		return currentGarbageLevel;
	}

	// Static  -------------------------------------

	public static void SetGarbagePool(GarbagePool garbagePool) {
		GarbageTile.garbagePool = garbagePool;
	}
}
