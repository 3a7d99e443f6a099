/*
 * Keeps three per-level collections of pre-made, hidden garbage meshes and hands one out on
 * request. Awake clones each level's prefab array a fixed number of rounds, deactivates every
 * clone and parents it under the pool object. GetGarbageMeshForLevel sends levels 1 to 3 to a scan
 * that returns the first inactive clone. When none is free, it clones one more, cycling through
 * that level's prefabs. An instance counts as in use only while its GameObject is active, so
 * callers activate what they get and deactivate it to give it back. Dispose destroys every clone
 * and drops the lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class GarbagePool : MonoBehaviour {

	// Constants.
	private const int INITIAL_LEVEL1_GARBAGE_POOL_SIZE = 20;
	/// <summary>
	/// Sizes count rounds over a level's prefab array, not instances: with 4 level-2 prefabs, Awake
	/// makes 10 × 4 = 40 level-2 clones, ordered 0,1,2,3,0,1,...
	/// </summary>
	private const int INITIAL_LEVEL2_GARBAGE_POOL_SIZE = 10;
	private const int INITIAL_LEVEL3_GARBAGE_POOL_SIZE = 5;

	// Serialized Variables.
	[SerializeField]
	private MeshRenderer[] level1GarbageMeshes;
	[SerializeField]
	private MeshRenderer[] level2GarbageMeshes;
	[SerializeField]
	private MeshRenderer[] level3GarbageMeshes;

	// Member Variables. 
	private List<MeshRenderer> level1GarbageMeshPool;
	/// <summary>
	/// Each list holds every clone ever made for its level, the free ones as well as those in use.
	/// </summary>
	private List<MeshRenderer> level2GarbageMeshPool;
	private List<MeshRenderer> level3GarbageMeshPool;
	/// <summary>
	/// Index of the prefab used when a pool must grow; it starts at 0 and wraps after the last
	/// prefab.
	/// </summary>
	private int level1GarbageIndexGeneration;
	private int level2GarbageIndexGeneration;
	private int level3GarbageIndexGeneration;

	// Setup  -------------------------------------

	protected void Awake() {
		// The lists are created before any clone so that Add, the Get scans and Dispose always
		// find them non-null.
		level1GarbageMeshPool = new List<MeshRenderer>();
		level2GarbageMeshPool = new List<MeshRenderer>();
		level3GarbageMeshPool = new List<MeshRenderer>();

		MeshRenderer tempMeshRenderer;

		// Generate garbage meshes for each garbage level.
		for (int i = 0; i < INITIAL_LEVEL1_GARBAGE_POOL_SIZE; i++) {
			for (int j = 0, j_Count = level1GarbageMeshes.Length; j < j_Count; j++) {
				// Each clone is deactivated at once so the scans treat it as free. It is parented
				// under the pool so it hides and is destroyed along with the pool object.
				tempMeshRenderer = Instantiate<MeshRenderer>(level1GarbageMeshes[j]);
				level1GarbageMeshPool.Add(tempMeshRenderer);
				tempMeshRenderer.gameObject.SetActive(false);
				tempMeshRenderer.gameObject.transform.SetParent(gameObject.transform);
			}
		}
		for (int i = 0; i < INITIAL_LEVEL2_GARBAGE_POOL_SIZE; i++) {
			for (int j = 0, j_Count = level2GarbageMeshes.Length; j < j_Count; j++) {
				tempMeshRenderer = Instantiate<MeshRenderer>(level2GarbageMeshes[j]);
				level2GarbageMeshPool.Add(tempMeshRenderer);
				tempMeshRenderer.gameObject.SetActive(false);
				tempMeshRenderer.gameObject.transform.SetParent(gameObject.transform);
			}
		}
		for (int i = 0; i < INITIAL_LEVEL3_GARBAGE_POOL_SIZE; i++) {
			for (int j = 0, j_Count = level3GarbageMeshes.Length; j < j_Count; j++) {
				tempMeshRenderer = Instantiate<MeshRenderer>(level3GarbageMeshes[j]);
				level3GarbageMeshPool.Add(tempMeshRenderer);
				tempMeshRenderer.gameObject.SetActive(false);
				tempMeshRenderer.gameObject.transform.SetParent(gameObject.transform);
			}
		}
	}

	public void Dispose() {
		// Destroys every clone and sets the lists to null; the Get methods index these lists, so
		// they depend on Awake's lists still being there.
		for (int i = 0, i_Count = level1GarbageMeshPool.Count; i < i_Count; i++) {
			Destroy(level1GarbageMeshPool[i].gameObject);
		}
		for (int i = 0, i_Count = level2GarbageMeshPool.Count; i < i_Count; i++) {
			Destroy(level2GarbageMeshPool[i].gameObject);
		}
		for (int i = 0, i_Count = level3GarbageMeshPool.Count; i < i_Count; i++) {
			Destroy(level3GarbageMeshPool[i].gameObject);
		}

		level1GarbageMeshPool = null;
		level2GarbageMeshPool = null;
		level3GarbageMeshPool = null;
	}

	// Functionality  -------------------------------------

	public MeshRenderer GetGarbageMeshForLevel(int garbageLevel) {
		switch(garbageLevel) {
			case 1:		return GetLevel1GarbageMesh();
			case 2:		return GetLevel2GarbageMesh();
			case 3:		return GetLevel3GarbageMesh();

			// Level 0 and any value outside 1 to 3 yield null, so only levels above zero are
			// requested.
			default:	return null;
		}
	}

	private MeshRenderer GetLevel1GarbageMesh() {
		// Linear scan for the first inactive clone. The clone stays inactive until the caller
		// activates it, so two calls with no activation in between return the same one.
		for (int i = 0, i_Count = level1GarbageMeshPool.Count; i < i_Count; i++) {
			if (!level1GarbageMeshPool[i].gameObject.activeSelf) {
				return level1GarbageMeshPool[i];
			}
		}
		// Reached only when every clone is active, so the pool grows by exactly one.
		return GenerateNewLevel1GarbageMesh();
	}

	private MeshRenderer GenerateNewLevel1GarbageMesh() {
		// Post-increment takes the current prefab, then advances; with 3 prefabs, successive
		// growths use indices 0, 1, 2, 0, ...
		MeshRenderer newGarbageMesh = Instantiate<MeshRenderer>(level1GarbageMeshes[level1GarbageIndexGeneration++]);
		level1GarbageMeshPool.Add(newGarbageMesh);
		newGarbageMesh.gameObject.SetActive(false);
		// worldPositionStays false keeps the clone's local transform, unlike Awake, which keeps
		// world position; GarbageTile sets the world position after fetching anyway.
		newGarbageMesh.gameObject.transform.SetParent(gameObject.transform, false);
		if (level1GarbageIndexGeneration >= level1GarbageMeshes.Length) {
			level1GarbageIndexGeneration = 0;
		}
		return newGarbageMesh;
	}

	private MeshRenderer GetLevel2GarbageMesh() {
		for (int i = 0, i_Count = level2GarbageMeshPool.Count; i < i_Count; i++) {
			if (!level2GarbageMeshPool[i].gameObject.activeSelf) {
				return level2GarbageMeshPool[i];
			}
		}
		return GenerateNewLevel2GarbageMesh();
	}

	private MeshRenderer GenerateNewLevel2GarbageMesh() {
		MeshRenderer newGarbageMesh = Instantiate<MeshRenderer>(level2GarbageMeshes[level2GarbageIndexGeneration++]);
		level2GarbageMeshPool.Add(newGarbageMesh);
		newGarbageMesh.gameObject.SetActive(false);
		newGarbageMesh.gameObject.transform.SetParent(gameObject.transform, false);
		if (level2GarbageIndexGeneration >= level2GarbageMeshes.Length) {
			level2GarbageIndexGeneration = 0;
		}
		return newGarbageMesh;
	}

	private MeshRenderer GetLevel3GarbageMesh() {
		for (int i = 0, i_Count = level3GarbageMeshPool.Count; i < i_Count; i++) {
			if (!level3GarbageMeshPool[i].gameObject.activeSelf) {
				return level3GarbageMeshPool[i];
			}
		}
		return GenerateNewLevel3GarbageMesh();
	}

	private MeshRenderer GenerateNewLevel3GarbageMesh() {
		MeshRenderer newGarbageMesh = Instantiate<MeshRenderer>(level3GarbageMeshes[level3GarbageIndexGeneration++]);
		level3GarbageMeshPool.Add(newGarbageMesh);
		newGarbageMesh.gameObject.SetActive(false);
		newGarbageMesh.gameObject.transform.SetParent(gameObject.transform, false);
		if (level3GarbageIndexGeneration >= level3GarbageMeshes.Length) {
			level3GarbageIndexGeneration = 0;
		}
		return newGarbageMesh;
	}
}
