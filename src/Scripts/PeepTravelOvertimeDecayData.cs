/*
 * Serializable per-tile travel decay for fun, hygiene and food, each with an integer maximum.
 */
using System;

[Serializable]
public class PeepTravelOvertimeDecayData
{
	public float funPerTileDecay;
	public float hygienePerTileDecay;
	public float foodPerTileDecay;
	public int maxFunPerTileDecay;
	public int maxHygienePerTileDecay;
	public int maxFoodPerTileDecay;
}
