/*
 * One row of the CoasterLimitation table, keyed by coasterType in CoasterDatabase. It holds speed,
 * height, bank and curve limits, plus a target and threshold pair for each of inversion, drop, air
 * time, speed, height, bank, length and duration.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class CoasterLimitationData
{
	public CoasterTypeEnum coasterType;
	public float minSpeed;
	public float maxSpeed;
	public int maxHeight;
	public float maxNaturalBank;
	public float maxBank;
	public float minCurveAngle;
	public float targetInversion;
	public float inversionThreshold;
	public int targetDrop;
	public int dropThreshold;
	public float targetAirTime;
	public float airTimeThreshold;
	public float targetSpeed;
	public float speedThreshold;
	public int targetHeight;
	public int heightThreshold;
	public float targetBank;
	public float bankThreshold;
	public float targetLength;
	public float lengthThreshold;
	public float targetDuration;
	public float durationThreshold;
	public float maxLength;
}
