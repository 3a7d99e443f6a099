/// <summary>
/// Where an achievement stands; AchievementInfoData shows the part of its prefab at this index.
/// </summary>
public enum AchievementState
{
    InProgress,
    Progress = InProgress,
    Resolved,
    Closed,
    Locked
}
