/*
 * Serializable per-activity decay amounts for a peep's fun, hygiene and food.
 */
using System;

[Serializable]
public class PeepActivityOvertimeDecayData
{
	public float funPerActivityDecay;
	public float hygienePerActivityDecay;
	public float foodPerActivityDecay;
}
