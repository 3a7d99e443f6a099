/*
 * A single-field record; ParkDatabase reads maxEntities from the ParkLimitation table.
 */
using System;

[Serializable]
public class ParkEntitiesLimitation
{
	public int maxEntities;
}
