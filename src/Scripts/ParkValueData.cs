/*
 * Three serializable penalties, for placing a ride, a shop and a prop.
 */
using System;

[Serializable]
public class ParkValueData
{
	public float ridePlacedPenality;
	public float shopPlacedPenality;
	public float propPlacedPenality;
}
