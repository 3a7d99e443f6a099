using System;

/// <summary>
/// The marketing campaigns' row (database "Marketing"): for the free and the paid campaign, the share of peeps and of
/// coins added, the running time in minutes; the paid campaign's price in tickets, the level that unlocks the
/// campaigns, and the minutes left under which the timer turns red.
/// </summary>
[Serializable]
public class MarketingBonusData
{
	public float freePeepBoost;
	public float freeCoinBoost;
	public int freeTimer;
	public float paidPeepBoost;
	public float paidCoinBoost;
	public int paidTimer;
	public float paidPrice;
	public int levelUnlock;
	public float redWarning;
}
