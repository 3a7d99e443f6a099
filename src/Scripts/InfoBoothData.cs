/*
 * Adds nothing to InfluenceablePEData and exists as a separate type for info booths.
 */
using System;

[Serializable]
public class InfoBoothData : InfluenceablePEData
{
}
