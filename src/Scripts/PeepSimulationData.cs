/*
 * A serializable base simulated peep amount, plus simulExtendValue.
 */
using System;

[Serializable]
public class PeepSimulationData
{
	public int basePeepSimulAmount;
	public float simulExtendValue;
}
