/*
 * Saves which park expansions are locked. The manager's save data registers with the server save
 * system when it is constructed. On compile, it builds one nested ParkExpansionSaveData per
 * expansion through CreateSaveDataObject. The nested type has a null SAVE_PATH and lives inside
 * the manager's array, where GetParkExpansionSaveDataByID finds an entry by its id.
 */
using Evrivik.RCTM.SaveManager;
using System;
using UnityEngine;

[Serializable]
public class ParkExpansionManagerSaveData : SaveData<ParkExpansionManager, ParkExpansionManagerSaveData>
{

	public override string SAVE_PATH => "ParkExpansionStates.gd";
	public override bool SaveToPlayfab => true;
	public override bool IsPrivate => false;
	public ParkExpansionManagerSaveData() {
		AddToServerSaveSystem();
	}

	public ParkExpansionSaveData[] parkExpansionSaveDatas;

	protected override ParkExpansionManagerSaveData CompileSaveData(ParkExpansionManager objectToSave)
	{
		var parkExpansions = objectToSave.GetParkExpansions();
		// The array is replaced on every compile, so its length always matches the current number
		// of expansions.
		this.parkExpansionSaveDatas = new ParkExpansionSaveData[parkExpansions.Length];

		for (int i = 0, length = parkExpansions.Length; i < length; i++)
		{
			this.parkExpansionSaveDatas[i] = SaveData<ParkExpansion, ParkExpansionSaveData>.CreateSaveDataObject(parkExpansions[i]);
		}

		return this;
	}

	public ParkExpansionSaveData GetParkExpansionSaveDataByID(int idNumber)
	{
		if(this.parkExpansionSaveDatas == null)
		{
			return null;
		}
		// This is a linear search: if two entries share an id the first one wins, and null is
		// returned when there is no array or no match.
		for (int i = 0, length = this.parkExpansionSaveDatas.Length; i < length; i++)
		{
			if(this.parkExpansionSaveDatas[i].parkExpansionID == idNumber)
			{
				return this.parkExpansionSaveDatas[i];
			}
		}
		return null;
	}

	public void ForceSave() 
	{
		SaveManager.ForceSave<ParkExpansionManager, ParkExpansionManagerSaveData>(this);
	}
}

[Serializable]
public class ParkExpansionSaveData : SaveData<ParkExpansion, ParkExpansionSaveData>
{

	public override string SAVE_PATH => null;

	public int parkExpansionID;
	public bool isLocked;

	public ParkExpansionSaveData() { }

	protected override ParkExpansionSaveData CompileSaveData(ParkExpansion objectToSave)
	{
		this.parkExpansionID = objectToSave.ParkExpansionID;
		this.isLocked = objectToSave.IsLocked();
		return this;
	}

}
