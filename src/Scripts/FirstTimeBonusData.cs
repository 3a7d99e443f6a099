/*
 * Serializable record with one int field, firstTimeBonus, and no logic.
 */
using System;

[Serializable]
public class FirstTimeBonusData
{
	public int firstTimeBonus;
}
