/*
 * A serializable record holding one float, timeToLerp, for HUD lerping.
 */
using System;

[Serializable]
public class HUDLerpingData
{
	public float timeToLerp;
}
