/// <summary>
/// Serializable data shapes for ride tuning: min/max scale thresholds, price-difference bands with
/// a bonus ratio, visual load bands, ride durations, and an empty coaster card variant.
/// </summary>
[System.Serializable]
public class RideEINChartData
{
    public int scaleTresholdMin;
    public int scaleTresholdMax;
}
[System.Serializable]
public class RidePriceRatioBonusData
{
    public int priceDiffTresholdMin;
    public int priceDiffTresholdMax;
    public float priceRatioBonus;
}
[System.Serializable]
public class RideVisualLoadData
{
    public float loadTresholdMin;
    public float loadTresholdMax;
}
[System.Serializable]
public class StayInRideData
{
    public float inRideTime;
    public float visualInRideTime;
    /// <summary>
    /// Only this duration is skipped by serialization, so it holds its default after loading.
    /// </summary>
    [System.NonSerialized]
    public float inRideTimeInSeconds;
    public float visualInRideTimeInSeconds;
}
[System.Serializable]
public class BYOCoasterData : BaseCoasterData
{
}
