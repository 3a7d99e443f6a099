/*
 * Splits the player-id-to-date map into two parallel lists, playerID and dateTimes, matched by
 * index; the date strings are copied as they are stored, and ForceSave passes this object to
 * SaveManager.
 */
using Evrivik.RCTM.Social;
using Evrivik.RCTM.SaveManager;
using System.Collections.Generic;
using UnityEngine;

public class PlayerGiftingInfoSaveData : SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>
{

	public override string SAVE_PATH => $"PlayerGiftingInfoSaveData.gd";
	public override bool SaveToPlayfab => true;
	
	public List<string> playerID = new List<string>();
	public List<string> dateTimes = new List<string>();

	public PlayerGiftingInfoSaveData() { }

	protected override PlayerGiftingInfoSaveData CompileSaveData(PlayerGiftingInfo playerGiftingInfoToSave)
	{
		// Both lists are cleared first so that a repeat compile does not leave earlier entries
		// behind.
		this.playerID.Clear();
		this.dateTimes.Clear();

		foreach(KeyValuePair<string,string> entry in playerGiftingInfoToSave.mappingPlayerIDToDateTime)
		{
			this.playerID.Add(entry.Key);
			this.dateTimes.Add(entry.Value);
		}

		return this;
	}

	public void ForceSave()
	{
		SaveManager.ForceSave<PlayerGiftingInfo, PlayerGiftingInfoSaveData>(this);
	}
}
