/*
 * Serializable record with one int field, foodPrefBonus, and no logic.
 */
using System;

[Serializable]
public class FoodPreferenceBonusData
{
	public int foodPrefBonus;
}
