/*
 * One expansion area, given as bottom-left and top-right grid indices, with pLevelRequired, cost
 * and waitingTime.
 */
using System;

[Serializable]
public class ParkExpansionData
{
	public int parkExpansionID;
	public int bottomLeftXIndex;
	public int bottomLeftYIndex;
	public int topRightXIndex;
	public int topRightYIndex;
	public int pLevelRequired;
	public int cost;
	public int waitingTime;
}
