namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// The data of an InfluenceSystemEvent: the park entity it is about.
    /// </summary>
    public struct InfluenceSystemEventCommandStruct
    {
        public ParkEntity parkEntity;
    }
}
