/// <summary>
/// Coaster card type that adds nothing to BaseCoasterData.
/// </summary>
[System.Serializable]
public class BlueprintCoasterData : BaseCoasterData
{
}
