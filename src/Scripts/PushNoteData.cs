using System;

[Serializable]
public class PushNoteData
{
	public float pNBrokenTrigger;
	public float pNFullRideTrigger;
}
