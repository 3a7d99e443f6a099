/*
 * Three serialized satisfaction weights; sumSatisfactionWeight is NonSerialized, so data never
 * fills it.
 */
using System;

[Serializable]
public class PeepSatisfactionWeightData
{
	public int funSatisfactionWeight;
	public int hygieneSatisfactionWeight;
	public int satietySatisfactionWeight;
	[NonSerialized]
	public int sumSatisfactionWeight;
}
