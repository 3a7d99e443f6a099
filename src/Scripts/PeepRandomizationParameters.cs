/*
 * Serializable randomization factors for time alive left, fun, hygiene and satiety.
 */
using System;

[Serializable]
public class PeepRandomizationParameters
{
	public float timeAliveLeftFactor;
	public float funChangingFactor;
	public float hygieneChangingFactor;
	public float satietyChangingFactor;
}
