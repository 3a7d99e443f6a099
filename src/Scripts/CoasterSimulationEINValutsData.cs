/*
 * One row of the SimulationEINValues table. For each of speed, height, bank, length, duration, air
 * time, inversion and drop it stores three integers, for results under, on and over the average.
 * CoasterDatabase keeps the rows as a list.
 */
using System;

[Serializable]
public class CoasterSimulationEINValuesData
{
	public int underAverageSpeed;
	public int onAverageSpeed;
	public int overAverageSpeed;
	public int underAverageHeight;
	public int onAverageHeight;
	public int overAverageHeight;
	public int underAverageBank;
	public int onAverageBank;
	public int overAverageBank;
	public int underAverageLength;
	public int onAverageLength;
	public int overAverageLength;
	public int underAverageDuration;
	public int onAverageDuration;
	public int overAverageDuration;
	public int underAverageAirTime;
	public int onAverageAirTime;
	public int overAverageAirTime;
	public int underAverageInversion;
	public int onAverageInversion;
	public int overAverageInversion;
	public int underAverageDrop;
	public int onAverageDrop;
	public int overAverageDrop;
}
