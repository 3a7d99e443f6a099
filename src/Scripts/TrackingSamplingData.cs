/*
 * A serializable tracking sampling percentage, the only field here.
 */
using System;

[Serializable]
public class TrackingSamplingData
{
	public float samplingPercentage;
}
