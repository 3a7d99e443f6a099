/*
 * Start-up loading timings; simulationConvergingTimeInMin is NonSerialized, so serializers skip
 * it.
 */
using System;

[Serializable]
public class ParkLoadingData
{
	public float maxLoadingTimeOnStartUp;
	public float simulationConvergingTime;
	[NonSerialized]
	public float simulationConvergingTimeInMin;
}
