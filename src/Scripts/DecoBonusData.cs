/*
 * Serializable record with one float field, decoBonusMulti, and no logic.
 */
using System;

[Serializable]
public class DecoBonusData
{
	public float decoBonusMulti;
}
