/*
 * Serializable peep generation settings: base, ratio, cap, visible peep limit and not-in-ride
 * factor.
 */
using System;

[Serializable]
public class PeepGenerationData
{
	public float basePeepGeneration;
	public float generationRatio;
	public float maxPeepGeneration;
	public int maxVisiblePeeps;
	public float notInRideFactor;
}
