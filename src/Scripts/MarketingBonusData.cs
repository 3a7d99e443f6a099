using System;

[Serializable]
public class MarketingBonusData
{
	public int levelUnlock;
	public float freePeepBoost;
	public float freeCoinBoost;
	public int freeTimer;
	public float paidPeepBoost;
	public float paidCoinBoost;
	public int paidTimer;
	public int paidPrice;
	public int redWarning;
}
