/*
 * Two serializable data classes hold challenge settings. ChallengeParameters has an active flag
 * and four integer values, and ChallengeTable has min/max bounds on ride measurements, required
 * special items and reward amounts. Neither class has methods or validation, and every field
 * starts at zero, false or null.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// Serializers that honor this attribute can write and read the public fields.
/// </summary>
[Serializable]
public class ChallengeParameters
{
	/// <summary>
	/// Nothing limits the ranges of these values.
	/// </summary>
	public bool isActive = false;
	public int startingDay = 0;
	public int startingHour = 0;
	public int redWarning = 0;
	public int pushNote = 0;

}

[Serializable]
public class ChallengeTable
{
    public string assetName;
    public string locId;
    public string imageId;
    public int pLevelMin = 0;
    public int pLevelMax = 0;
    public int week = 0;
    public CoasterTypeEnum coasterType;
    /// <summary>
    /// No bound pair checks that min is at most max.
    /// </summary>
    public int minInversionCount = 0;
    public int maxInversionCount = 0;
    public int minDropCount = 0;
    public int maxDropCount = 0;
    public float minAirTimeCount = 0;
    public float maxAirTimeCount = 0;
    public float minSpeed = 0;
    public float maxSpeed = 0;
    public float minAverageSpeed = 0;
    public float maxAverageSpeed = 0;
    public float minHeight = 0;
    public float maxHeight = 0;
    public float minAverageHeight = 0;
    public float maxAverageHeight = 0;
    public float minBank = 0;
    public float maxBank = 0;
    public float minAverageBank = 0;
    public float maxAverageBank = 0;
    public float minLength = 0;
    public float maxLength = 0;
    public float minDuration = 0;
    public float maxDuration = 0;
    public int minE = 0;
    public int maxE = 0;
    public int minI = 0;
    public int maxI = 0;
    public int minN = 0;
    public int maxN = 0;
    public int minInsertCount = 0;
    public int maxInsertCount = 0;
    public bool stationModifier = false;
    public bool trainModifier = false;
    /// <summary>
    /// These two arrays are separate, and nothing here keeps their lengths equal.
    /// </summary>
    public string[] requiredSpecialId;
    public int[] requiredSpecialAmount;
    public string cardPack;
    public int tickets = 0;
    public int coins = 0;
    public int rewardXp = 0;
}
