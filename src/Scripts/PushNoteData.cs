using System;

/// <summary>
/// The push notes' row (database "PushNote"): the share of full rides, and of broken rides, at which the game
/// schedules the notification that tells of them.
/// </summary>
[Serializable]
public class PushNoteData
{
	public float pNFullRideTrigger;
	public float pNBrokenTrigger;
}
