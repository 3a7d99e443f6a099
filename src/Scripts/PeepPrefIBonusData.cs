/*
 * Serializable integer bonuses named under, on and over IPref.
 */
using System;

[Serializable]
public class PeepPrefIBonusData
{
	public int underIPrefBonus;
	public int onIPrefBonus;
	public int overIPrefBonus;
}
