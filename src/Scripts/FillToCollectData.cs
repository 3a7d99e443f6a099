/*
 * Serializable record with one float field, fillToCollect, and no logic.
 */
using System;

[Serializable]
public class FillToCollectData
{
	public float fillToCollect;
}
