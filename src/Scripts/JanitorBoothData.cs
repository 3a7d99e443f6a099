/*
 * Adds nothing to InfluenceablePEData and exists as a separate type for janitor booths.
 */
using System;

[Serializable]
public class JanitorBoothData : InfluenceablePEData
{
}
