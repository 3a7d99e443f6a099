namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Game events of the missions; the data is a MissionActionGoal.
    /// </summary>
    public enum MissionEnum
    {
        Mission
    }
}
