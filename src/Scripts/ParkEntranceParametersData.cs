/*
 * Serializable record; the percentage field is NonSerialized, so deserialization leaves it at its
 * default.
 */
using System;

[Serializable]
public class ParkEntranceParametersData
{
	public int ParkEntranceStorageAmount;
	public float ParkEntranceTimeToFill;
	public int ParkEntranceIconMarkerCollectAmount;
	[NonSerialized]
	public float ParkEntranceIconMarkerCollectAmountPercentage;
}
