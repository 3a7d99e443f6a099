/*
 * Serializable holder of park entity data for one block size, handed out round-robin: with three
 * entries, GetParkEntityData returns indices 0, 1, 2, 0.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ModelListing {
	private int loopIndex;
	public int objectCount = 0;
	public int maxObjectCount = 0;
	public Point objectBlockSize;
	public List<BaseParkEntityData> peDataList = new List<BaseParkEntityData>();

	public ModelListing(Point blockSize, List<BaseParkEntityData> peDataList) {
		objectBlockSize = blockSize;
		this.peDataList = peDataList;
		objectCount = 0; maxObjectCount = 0;
	}

	public BaseParkEntityData GetParkEntityData() {
		// An empty list throws on this indexer.
		var parkEntityData = peDataList[loopIndex++];
		if (loopIndex >= peDataList.Count) {
			loopIndex = 0;
		}
		return parkEntityData;
	}

	public void ResetCount() {
		objectCount = maxObjectCount;
	}
}
