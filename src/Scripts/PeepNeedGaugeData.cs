/*
 * Serializable minimum and maximum satisfaction thresholds of a peep need gauge.
 */
using System;

[Serializable]
public class PeepNeedGaugeData
{
	public float satisfactionTresholdMin;
	public float satisfactionTresholdMax;
}
