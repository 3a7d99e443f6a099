/*
 * A collectible park entity data record tied to one coaster type.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class CoasterStationData : CollectiblePEData
{
	public CoasterTypeEnum coasterType;
}
