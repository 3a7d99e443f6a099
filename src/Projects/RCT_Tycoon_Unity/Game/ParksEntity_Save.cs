/*
 * Saves every entity in the park as parallel lists, where index i in each list belongs to the same
 * entity, and stores the park entrance as one nested object. CompileSaveData clears the lists and
 * has CompileDataIntoLists append one entry per entity, writing -1 or an empty string where an
 * entity lacks a brick or a custom color. CompileLoadedData runs on loaded data and turns the
 * lists back into ParkEntitySaveData objects. Along the way it upgrades tiered cards and moves any
 * spline data still held here into separate CoasterSaveData files.
 */
using Dreamteck.Splines;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Views;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps one coaster's spline point array so that the array can be an element of a serialized list.
/// </summary>
[Serializable]
public class ListOfSplinePoints
{
	public SplinePoint[] splinePointsList;
}

[Serializable]
public class ListOfSpecialtyPieces
{
	public SpecialtyPiece.SpecialtyPieceData[] specialtyPiecesList;
}

public class ParkSaveData : SaveData<Park, ParkSaveData>
{

	/// <summary>
	/// Set when any entity's legacy spline data was moved out during CompileLoadedData; it then
	/// triggers clearing those lists and saving the park again.
	/// </summary>
	[NonSerialized]
	private bool backwardCompatibilityExecutedForCoasterData = false;

	public ParkSaveData()
	{
		AddToServerSaveSystem();
	}

	private static string SavePath = "Park.gd";
	public override string SAVE_PATH => ParkSaveData.SavePath;
	public override bool SaveToPlayfab => true;
	public override bool IsPrivate => false;

	/// <summary>
	/// Not serialized; CompileLoadedData rebuilds it from the lists after loading.
	/// </summary>
	[NonSerialized]
	public ParkEntitySaveData[] parkEntitiesSaveData;

	//GENERIC DATA
	public List<string> parkEntityNames = new List<string>();
	public List<int> parkEntityInstanceNumbers = new List<int>();
	public List<string> identificationName = new List<string>();
	public List<Point> position = new List<Point>();
	public List<ParkConstants.RotationAngleMultiplier> rotation = new List<ParkConstants.RotationAngleMultiplier>();


	//COLLECTABLE BRICK DATA
	public List<int> currentPrice = new List<int>();

	//BASIC BRICK DATA
	public List<float> peepsPerHourPresimulation = new List<float>();
	/// <summary>
	/// A value of -1 here marks an entity without a BasicBrick, and CompileLoadedData checks only
	/// this list to decide whether to restore all four presimulation values.
	/// </summary>
	public List<int> numRequestsPresimulation = new List<int>();
	public List<float> cashFlowPresimulation = new List<float>();

	public List<float> avgSatisfaction = new List<float>();
	public List<string> lastCashCollectDateTimeString = new List<string>();

	public ParkEntranceSaveData parkEntranceSaveData;

	/// <summary>
	/// Color ids are appended only when the entity has a ParkEntityComponent, so these lists can be
	/// shorter than the others, and the loader checks Count before reading them; an empty string
	/// stands for a default color or a missing custom id.
	/// </summary>
	public List<string> mainColorCardIds = new List<string>();
	public List<string> secondaryColorCardIds = new List<string>();
	public List<string> detailColorCardIds = new List<string>();
	public List<float> loadPresimulation = new List<float>();

	public List<string> guid = new List<string>();

	/// <summary>
	/// These legacy coaster lists are read only by CompileLoadedData, and after migration
	/// splinePoints, specialtyPieces and closedTrack are cleared and set to null.
	/// </summary>
	public List<ListOfSplinePoints> splinePoints = new List<ListOfSplinePoints>();
	public List<ListOfSpecialtyPieces> specialtyPieces = new List<ListOfSpecialtyPieces>();
	public List<CoasterStationModifierData> coasterStationModifiers = new List<CoasterStationModifierData>();
	public List<CoasterTrainModifierData> coasterTrainModifiers = new List<CoasterTrainModifierData>();

	public List<bool> closedTrack = new List<bool>();


	protected override ParkSaveData CompileSaveData(Park parkToSave)
	{
		List<ParkEntity> parkEntities = parkToSave.GetParkEntitiesAsList();


		this.parkEntitiesSaveData = new ParkEntitySaveData[parkEntities.Count];

		// Clearing first keeps index i pointing to the same entity in every list when the object
		// is compiled again.
		this.ClearLists();

		//COMPILATION OF TRIMMED DOWN GENERIC DATA
		for (int i = 0, length = parkEntities.Count; i < length; i++)
		{
			this.CompileDataIntoLists(parkEntities[i]);
		}

		// The entrance is saved as a nested object rather than as an entry in the lists.
		this.parkEntranceSaveData = SaveData<ParkEntrance, ParkEntranceSaveData>.CreateSaveDataObject(parkToSave.GetParkEntrance());

		return this;
	}

	public void CompileLoadedData()
	{
		// parkEntityNames sets the entity count, so every list indexed below without a Count check
		// must be at least that long.
		this.parkEntitiesSaveData = new ParkEntitySaveData[this.parkEntityNames.Count];

		for (int i = 0, length = this.parkEntityNames.Count; i < length; i++)
		{
			ParkEntitySaveData data = new ParkEntitySaveData();

			data.identificationName = this.identificationName[i];

			// If the saved card unlocks through a tiered achievement below tier 3, the entity is
			// switched to a higher tier's card when the inventory holds that card. Higher tiers
			// are checked in list order, and a later match overwrites an earlier one; for example,
			// a tier 1 entity whose tier 2 and tier 3 cards are both owned ends up with whichever
			// of those comes last in the list.
			BaseCardData cardData = CardDatabase.GetCardByIdentificationName(data.identificationName);
			if (cardData != null)
			{
				string achievementUnlockId = cardData.achievementUnlock;
				if (achievementUnlockId != null && achievementUnlockId != string.Empty)
				{
					AchievementData achievementData = AchievementDatabase.GetAchievementData(cardData.achievementUnlock);

					if (achievementData != null && achievementData.isTier && achievementData.tierNumber < 3)
					{
						List<AchievementData> achievementTiers = AchievementDatabase.GetAchievementTierData(cardData.achievementUnlock);

						for (int j = 0, length2 = achievementTiers.Count; j < length2; j++)
						{
							AchievementData currentTierData = achievementTiers[j];
							if (currentTierData.tierNumber > achievementData.tierNumber)
							{
								BaseCardData nextTierParkEntity = CardInventory.Instance.GetCardOfAchievementUnlock(currentTierData.assetName);

								if (nextTierParkEntity != null && nextTierParkEntity.GetCard() != null)
								{
									data.identificationName = nextTierParkEntity.identificationName;
								}
							}
						}
					}
				}
			}

			data.positionInGrid = this.position[i];
			data.rotation = this.rotation[i];
			if (this.currentPrice[i] != -1)
			{//if current price was invalid, then it wasn't saved.
				data.currentPrice = this.currentPrice[i];
				data.lastCashCollectDateTimeString = this.lastCashCollectDateTimeString[i];
			}
			if (this.numRequestsPresimulation[i] != -1)
			{//if numRequestsPresimulation was invalid, then it wasn't saved.
				data.peepsPerHourPresimulation = this.peepsPerHourPresimulation[i];
				data.numRequestsPresimulation = this.numRequestsPresimulation[i];
				data.cashFlowPresimulation = this.cashFlowPresimulation[i];
				data.loadPresimulation = this.loadPresimulation[i];
			}
			// avgSatisfaction is -1 for the same entities that lack a BasicBrick, but it is
			// checked on its own.
			if (this.avgSatisfaction[i] != -1.0f)
			{
				data.avgSatisfaction = this.avgSatisfaction[i];
			}

			// These Count checks cover color lists that are shorter than the entity lists, leaving
			// the default id in data.
			if (this.mainColorCardIds.Count > i)
			{
				data.mainColorCardId = this.mainColorCardIds[i];
			}
			if (this.secondaryColorCardIds.Count > i)
			{
				data.secondaryColorCardId = this.secondaryColorCardIds[i];
			}
			if (this.detailColorCardIds.Count > i)
			{
				data.detailColorCardId = this.detailColorCardIds[i];
			}
			
			

			data.guid = this.guid[i];
			data.parkEntityName = this.parkEntityNames[i];
			// The instance number list may be null or shorter than the entity lists, in which case
			// the field keeps its default value.
			if(this.parkEntityInstanceNumbers != null && this.parkEntityInstanceNumbers.Count > i)
			{
				data.parkEntityInstanceNumber = this.parkEntityInstanceNumbers[i];
			}

			// An entity with a non-empty spline array still has its coaster data in the park file,
			// so that data is moved into its own CoasterSaveData file.
			if (this.splinePoints != null && this.splinePoints.Count > i
				&& this.splinePoints[i].splinePointsList != null && this.splinePoints[i].splinePointsList.Length > 0)
			{
				this.backwardCompatibilityExecutedForCoasterData = true;
				// A coaster file is named from the instance number, so an unassigned number is
				// first replaced by the next number from ParkEntityNamingManager. The list is
				// padded with the unassigned marker until index i exists; for example, with 2
				// stored numbers and i = 4, three markers are added and then index 4 is set.
				if (data.parkEntityInstanceNumber == ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED)
				{
					data.parkEntityInstanceNumber = ParkEntityNamingManager.Instance.GetParkEntityInstanceNextNumber(data.identificationName);
					while (this.parkEntityInstanceNumbers.Count <= i)
					{
						this.parkEntityInstanceNumbers.Add(ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED);
					}
					this.parkEntityInstanceNumbers[i] = data.parkEntityInstanceNumber;
				}

				// This constructor sets the file path from the name and instance number and
				// registers the object; the legacy fields are then copied in and written at once
				// with ForceSave.
				CoasterSaveData coasterSaveData = new CoasterSaveData(data);
				coasterSaveData.splinePoints = this.splinePoints[i].splinePointsList;
				coasterSaveData.closedTrack = this.closedTrack[i];
				coasterSaveData.specialtyPieces = specialtyPieces[i].specialtyPiecesList;
				// The modifier lists can be shorter than the entity count, and a missing entry
				// leaves the id null.
				if (i < coasterTrainModifiers.Count)
				{
					coasterSaveData.coasterTrainModifierDataIDName = this.coasterTrainModifiers[i].identificationName;
				}
				else
				{
					coasterSaveData.coasterTrainModifierDataIDName = null;
				}

				if (i < coasterStationModifiers.Count)
				{
					coasterSaveData.coasterStationModifierDataIDName = this.coasterStationModifiers[i].identificationName;
				}
				else
				{
					coasterSaveData.coasterStationModifierDataIDName = null;
				}
				
				coasterSaveData.ForceSave();
			}

			this.parkEntitiesSaveData[i] = data;
		}

		// Clearing and nulling the legacy lists before the forced save writes the park file
		// without them, so the migration condition is false on the next load.
		if (this.backwardCompatibilityExecutedForCoasterData)
		{
			this.splinePoints.Clear();
			this.splinePoints = null;
			this.specialtyPieces.Clear();
			this.specialtyPieces = null;
			this.closedTrack.Clear();
			this.closedTrack = null;
			SaveManager.ForceSave<Park, ParkSaveData>(this);
		}
	}

	/// <summary>
	/// Appends exactly one entry per entity to each list except the color lists, which get an entry
	/// only when a ParkEntityComponent is present.
	/// </summary>
	private void CompileDataIntoLists(ParkEntity parkEntityToSave)
	{
		this.position.Add(parkEntityToSave.PositionInGrid);
		this.identificationName.Add(parkEntityToSave.parkEntityData.identificationName);
		this.rotation.Add(parkEntityToSave.GetRotation());

		CollectableBrick collectableBrick = parkEntityToSave.construction.GetBrick<CollectableBrick>();
		if (collectableBrick != null)
		{
			this.currentPrice.Add(collectableBrick.CurrentPrice);
			this.lastCashCollectDateTimeString.Add(JsonUtilityX.DateTime2String(collectableBrick.LastCashCollectDateTime));
		}
		else
		{
			// With no CollectableBrick, a -1 price and an empty time string keep the lists aligned
			// and tell the loader to skip both values.
			this.currentPrice.Add(-1);
			this.lastCashCollectDateTimeString.Add(String.Empty);
		}
		
		BasicBrick basicBrick = parkEntityToSave.construction.GetBrick<BasicBrick>();
		if (basicBrick != null)
		{
			this.peepsPerHourPresimulation.Add(basicBrick.PeepsPerHourPresimulation);
			this.numRequestsPresimulation.Add(basicBrick.NumRequestsPresimulation);
			this.cashFlowPresimulation.Add(basicBrick.CashFlowPresimulation);
			this.loadPresimulation.Add(basicBrick.LoadPresimulation);

			this.avgSatisfaction.Add(basicBrick.AvgSatisfaction);
		}
		else
		{
			// With no BasicBrick, -1 goes into each presimulation list and into avgSatisfaction.
			this.peepsPerHourPresimulation.Add(-1.0f);
			this.numRequestsPresimulation.Add(-1);
			this.cashFlowPresimulation.Add(-1.0f);
			this.loadPresimulation.Add(-1.0f);
			this.avgSatisfaction.Add(-1);
		}
			

		ParkEntityComponent parkEntityComponent = parkEntityToSave.gameObject.GetComponent<ParkEntityComponent>();

		if (parkEntityComponent != null)
		{
			string cardId;
			// Each color part stores an empty string when it uses the default color or has no
			// custom id, and otherwise stores the custom color card id.
			if (parkEntityComponent.IsDefaultColor(EntityColorParts.Main))
			{
				this.mainColorCardIds.Add(string.Empty);
			}
			else
			{
				cardId = parkEntityComponent.GetCustomColorId(EntityColorParts.Main);
				if (cardId != null)
				{
					this.mainColorCardIds.Add(cardId);
				}
				else
				{
					this.mainColorCardIds.Add(string.Empty);
				}
			}

			if (parkEntityComponent.IsDefaultColor(EntityColorParts.Secondary))
			{
				this.secondaryColorCardIds.Add(string.Empty);
			}
			else
			{
				cardId = parkEntityComponent.GetCustomColorId(EntityColorParts.Secondary);
				if (cardId != null)
				{
					this.secondaryColorCardIds.Add(cardId);
				}
				else
				{
					this.secondaryColorCardIds.Add(string.Empty);
				}
			}

			if (parkEntityComponent.IsDefaultColor(EntityColorParts.Detail))
			{
				this.detailColorCardIds.Add(string.Empty);
			}
			else
			{
				cardId = parkEntityComponent.GetCustomColorId(EntityColorParts.Detail);
				if (cardId != null)
				{
					this.detailColorCardIds.Add(cardId);
				}
				else
				{
					this.detailColorCardIds.Add(string.Empty);
				}
			}
		}


		//PlayFab Parity
		this.guid.Add(parkEntityToSave.UniqueId.ToString());
		this.parkEntityNames.Add(parkEntityToSave.ParkEntityName);
		this.parkEntityInstanceNumbers.Add(parkEntityToSave.instanceNumber);
	}

	/// <summary>
	/// Empties the per-entity lists before a compile; the legacy coaster lists are not touched
	/// here.
	/// </summary>
	private void ClearLists()
	{
		this.parkEntityNames.Clear();
		this.identificationName.Clear();
		this.position.Clear();
		this.rotation.Clear();
		this.currentPrice.Clear();
		this.peepsPerHourPresimulation.Clear();
		this.numRequestsPresimulation.Clear();
		this.cashFlowPresimulation.Clear();
		this.lastCashCollectDateTimeString.Clear();
		this.mainColorCardIds.Clear();
		this.secondaryColorCardIds.Clear();
		this.detailColorCardIds.Clear();
		this.loadPresimulation.Clear();
		this.avgSatisfaction.Clear();
		this.guid.Clear();
		this.parkEntityNames.Clear();
		this.parkEntityInstanceNumbers.Clear();
	}
}
