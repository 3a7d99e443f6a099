/// <summary>
/// Where a mission in one of the mission slots stands: created, counting, done and waiting for its reward, or closed.
/// </summary>
public enum MissionState
{
    Closed,
    Created,
    InProgress,
    Resolved
}
