/// <summary>
/// Game events of the tutorial; the data is the name of the trigger or of the finished sequence ("Sequence1").
/// </summary>
public enum TutorialEvent
{
    Tutorial
}
