/// <summary>
/// The medal a tiered achievement shows: the tiers reached light bronze, then silver, then gold.
/// </summary>
public enum AchievementMedalType
{
    Bronze,
    Silver,
    Gold
}
