/*
 * Two serializable settings records: gift cost and timer, and a default price reset flag.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class GiftingData
{
	public int giftCostValue;
	public CurrencyTypeEnum giftCostType;
	public int giftTimer;
}

[Serializable]
public class DefaultPriceResetData
{
	public bool resetDefaultPrice;
}
