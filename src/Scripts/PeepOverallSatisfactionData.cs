/*
 * A serializable minimum threshold for a peep's overall satisfaction.
 */
using System;

[Serializable]
public class PeepOverallSatisfactionData
{
	public float satisfactionTresholdMin;
}
