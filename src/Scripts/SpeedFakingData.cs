/*
 * A single record of three speed faking floats, loaded once by CoasterDatabase.
 */
using System;

[Serializable]
public class SpeedFakingData
{
	public float SpeedPerDeltaV;
	public float FrictionFactor;
	public float FlatFriction;
}
