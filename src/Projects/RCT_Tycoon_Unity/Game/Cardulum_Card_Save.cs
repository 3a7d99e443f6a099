/*
 * Holds one card's entity name, amount and level; SAVE_PATH is null and Save is overridden, so
 * this type never writes a file of its own.
 */
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.SaveManager;
using System;
using UnityEngine;

[Serializable]
public class CardSaveData : SaveData<Card, CardSaveData>
{

	public override string SAVE_PATH => null;

	public string parkEntityIdentificationName;
	public int amount;
	public int level;

	public CardSaveData() { }

	protected override CardSaveData CompileSaveData(Card cardToSave)
	{
		this.parkEntityIdentificationName = cardToSave.entityData.identificationName;
		this.amount = cardToSave.amount;
		this.level = cardToSave.Level;
		return this;
	}

	public override void Save()
	{
		//No Op
	}
}
