/*
 * Serializable record with two fields, rootValue and startingPrice, and no logic.
 */
using System;

[Serializable]
public class DefaultPriceData
{
	public float rootValue;
	public int startingPrice;
}
