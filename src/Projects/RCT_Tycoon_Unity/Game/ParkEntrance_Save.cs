/*
 * Holds the park entrance's current price and its last cash collection time as a string; SAVE_PATH
 * is null, and ParkSaveData embeds an instance through CreateSaveDataObject.
 */
using Evrivik.RCTM.SaveManager;
using System;
using UnityEngine;

[Serializable]
public class ParkEntranceSaveData : SaveData<ParkEntrance, ParkEntranceSaveData>
{
	public override string SAVE_PATH => null;

	public int currentPrice;
	public string lastCashCollectDateTimeString;

	public ParkEntranceSaveData() { }

	protected override ParkEntranceSaveData CompileSaveData(ParkEntrance parkEntranceToSave)
	{
		this.currentPrice = parkEntranceToSave.CurrentPrice;
		this.lastCashCollectDateTimeString = JsonUtilityX.DateTime2String(parkEntranceToSave.LastCashCollectDateTime);
		return this;
	}
}
