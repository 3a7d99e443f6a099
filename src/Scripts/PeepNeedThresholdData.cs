/*
 * Food and hygiene are serialized; both factors are NonSerialized, so data never fills them.
 */
using System;

[Serializable]
public class PeepNeedThresholdData
{
	public float food;
	public float hygiene;
	[NonSerialized]
	public float foodFactor;
	[NonSerialized]
	public float hygieneFactor;
}
