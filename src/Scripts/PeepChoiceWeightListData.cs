/*
 * Pairs a choice weight type from the generated enum with an integer weight.
 */
using System;

[Serializable]
public class PeepChoiceWeightListData
{
	public Evrivik.RCTM.GeneratedEnums.ChoiceWeightTypeEnum type;
	public int weight;
}
