/*
 * Holds one achievement's mutable progress. A new entry starts with value zero, not complete,
 * InProgress state and no start time.
 */
using System;

namespace Evrivik.RCTM.Achievements
{
	public class AchievementProgress
	{
		public AchievementProgress(string id)
		{
			AchievementId = id;
			IsComplete = false;
			Value = 0;
			State = AchievementState.InProgress;
			StartTime = null;
		}
	
		public string AchievementId 
		{ get; private set; }
		public float Value 
		{ get; set; }
		public bool IsComplete 
		{ get; set; }
		public AchievementState State 
		{ get; set; }
		public DateTime? StartTime
		{ get; set; }
	}
}
