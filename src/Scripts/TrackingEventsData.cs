/*
 * A serializable pair of an event name and whether that event is active.
 */
using System;

[Serializable]
public class TrackingEventsData
{
	public string eventName;
	public bool eventActive;
}
