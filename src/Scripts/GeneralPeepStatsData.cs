/*
 * Serializable record; maxStayingTimeInHours is not serialized and stays at its default.
 */
using System;

[Serializable]
public class GeneralPeepStatsData
{
	public int walkingSpeed;
	public int parkKnowledge;
	public int maxStayingTime;
	[NonSerialized]
	public float maxStayingTimeInHours;
}
