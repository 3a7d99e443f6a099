/*
 * Serializable record with two float fields and no logic.
 */
using System;

[Serializable]
public class HygienePerRideData
{
	public float intensityTresholdMax;
	public float hygieneNBonus;
}
