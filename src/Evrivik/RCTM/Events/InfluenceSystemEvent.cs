namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Game events of the influence system; the data is an InfluenceSystemEventCommandStruct.
    /// </summary>
    public enum InfluenceSystemEvent
    {
        EntityConnectionToEntranceChangedStatus
    }
}
