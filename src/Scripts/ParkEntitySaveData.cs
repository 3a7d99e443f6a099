using System;

/// <summary>
/// What is saved of one park entity, rebuilt from the lists of ParkSaveData and handed to the park entity and its bricks on load.
/// </summary>
[Serializable]
public class ParkEntitySaveData
{
	public string identificationName;
	public string parkEntityName;
	public int parkEntityInstanceNumber = ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
	public string guid;
	public Point positionInGrid;
	public ParkConstants.RotationAngleMultiplier rotation;

	// collectable brick
	public int currentPrice;
	public string lastCashCollectDateTimeString = string.Empty;

	// basic brick
	public float peepsPerHourPresimulation;
	public int numRequestsPresimulation;
	public float cashFlowPresimulation;
	public float loadPresimulation;
	public float avgSatisfaction;

	// colors
	public string mainColorCardId;
	public string secondaryColorCardId;
	public string detailColorCardId;
}
