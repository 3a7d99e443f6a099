/*
 * Serializable record with four float fields and no logic.
 */
using System;

[Serializable]
public class JanitorModifierData
{
	public float coverageFactor;
	public float spawnRate;
	public float despawnRate;
	public float janitorHygieneValue;
}
