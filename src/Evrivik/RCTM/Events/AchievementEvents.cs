namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Game events of the achievements.
    /// </summary>
    public enum AchievementEvents
    {
        AchievementGoal,
        AchievementCheckMark,
        ClaimAchievement
    }
}
