/*
 * Serializable record: a bonus-type state with two float values.
 */
using System;

[Serializable]
public class EntrancePriceBonusData
{
	public Evrivik.RCTM.GeneratedEnums.EntrancePriceBonusTypeEnum state;
	public float parkPriceRatioTresholdMax;
	public float entrancePriceBonus;
}
