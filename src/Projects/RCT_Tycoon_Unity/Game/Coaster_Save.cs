/*
 * Saves a built coaster's track and settings to its own file, named from the entity's
 * identification name and instance number. Both non-default constructors set that path and
 * register the object with the server save system; the parameterless constructor leaves the path
 * empty. CompileSaveData reads the spline, specialty pieces, modifiers, stats and colors from the
 * live entity, but only for BYO cards. Load and ForceSave pass this object to SaveManager.
 */
using Dreamteck.Splines;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.SaveManager;
using System;
using UnityEngine;

[Serializable]
public class CoasterSaveData : SaveData<ParkEntity, CoasterSaveData>
{

	/// <summary>
	/// Marked NonSerialized, so the name and instance number are not written to the file; they are
	/// used only to build the path.
	/// </summary>
	[NonSerialized]
	public string identificationName;
	[NonSerialized]
	public int parkEntityInstanceNumber;

	[NonSerialized]
	private string savePath = string.Empty;
	public override string SAVE_PATH => this.savePath; 

	public SplinePoint[] splinePoints;
	public SpecialtyPiece.SpecialtyPieceData[] specialtyPieces;
	public string coasterStationModifierDataIDName;
	public string coasterTrainModifierDataIDName;
	public bool closedTrack;

	public int excitement;
	public int intensity;
	public int nausea;
	public int maxCapacity;
	public int storage;

	public Color trackSpineColor;
	public Color trackRailColor;
	public Color supportColor;
	public Color stationColor;

	public override bool SaveToPlayfab => true;
	public override bool IsPrivate => false;

	public CoasterSaveData() { }
	public CoasterSaveData(ParkEntitySaveData saveData) {
		identificationName = saveData.identificationName;
		parkEntityInstanceNumber = saveData.parkEntityInstanceNumber;
		SetSavePath();
	}

	public CoasterSaveData(ParkEntity parkEntityToSave)
	{
		this.identificationName = parkEntityToSave.parkEntityData.identificationName;
		this.parkEntityInstanceNumber = parkEntityToSave.instanceNumber;
		SetSavePath();
	}

	private void SetSavePath()
	{
		// For example, an identification name of "Loop" with instance number 2 gives "Loop2.gd";
		// registration happens after the path is set.
		this.savePath = this.identificationName + this.parkEntityInstanceNumber + ".gd";
		AddToServerSaveSystem();
	}

	public void ForceSave() 
	{
		SaveManager.ForceSave<ParkEntity, CoasterSaveData>(this);
	}

	public void Load()
	{
		SaveManager.LoadCoasterData(this);
	}

	protected override CoasterSaveData CompileSaveData(ParkEntity parkEntityToSave)
	{
		// For any other card type nothing is read, and the fields keep whatever values they
		// already held.
		if (parkEntityToSave.parkEntityData.cardType == CardTypeEnum.BYO)
		{
			//Splines
			SplineComputer splineComputer = parkEntityToSave.gameObject.GetComponentInChildren<SplineComputer>();
			if (splineComputer != null)
			{
				// The points are read in world space, so they describe where the track stands in
				// the park rather than its position relative to a parent.
				this.splinePoints = splineComputer.GetPoints(SplineComputer.Space.World);
				this.closedTrack = splineComputer.isClosed;
			}

			//SpecialtyPieces
			SpecialtyPiecesContainer specialtyPieceContainer = parkEntityToSave.gameObject.GetComponentInChildren<SpecialtyPiecesContainer>();
			if(specialtyPieceContainer != null)
			{
				this.specialtyPieces = new SpecialtyPiece.SpecialtyPieceData[specialtyPieceContainer.Pieces.Count];
				
				for (int i = 0, length = specialtyPieceContainer.Pieces.Count; i < length; i++)
				{
					// Writing through a ref stores each piece's data directly into its array slot.
					ref var pieceData = ref this.specialtyPieces[i];
					pieceData = specialtyPieceContainer.Pieces[i].GetSpecialtyPieceData();
				}				
			}

			//Modifiers
			CoasterBrick coasterBrick = parkEntityToSave.construction.GetBrick<CoasterBrick>();

			CoasterStationModifierData station = coasterBrick.GetCoasterStationModifierData();
			// When no station or train modifier is set, the matching id field keeps its earlier
			// value instead of being cleared.
			if(station != null)
			{
				this.coasterStationModifierDataIDName = station.identificationName;
			}

			CoasterTrainModifierData train = coasterBrick.GetCoasterTrainModifierData();
			if(train != null)
			{
				this.coasterTrainModifierDataIDName = train.identificationName;
			}

			//Stats
			this.excitement = coasterBrick.Excitement;
			this.intensity = coasterBrick.Intensity;
			this.nausea = coasterBrick.Nausea;

			this.maxCapacity = coasterBrick.MaxCapacity;
			this.storage = coasterBrick.Storage;

			//Colors (clear where none was picked)
			this.trackSpineColor = coasterBrick.TrackSpineColor.GetValueOrDefault();
			this.trackRailColor = coasterBrick.TrackRailColor.GetValueOrDefault();
			this.supportColor = coasterBrick.SupportColor.GetValueOrDefault();
			this.stationColor = coasterBrick.StationColor.GetValueOrDefault();
		}

		return this;
	}

}
